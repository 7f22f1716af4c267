/*
 * Lists the results a message box can return and the button layouts it can show.
 */
namespace SyriNex {
    public enum MessageboxButton {
        Ok,
        Yes,
        No,
        Canceled
    }

    public enum MessageboxStyle {
        Ok,
        Yes,
        No,
        YesNo,
        TextBox
    }
}
