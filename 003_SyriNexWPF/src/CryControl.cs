/*
 * Styles itself from the loader registered under T's name, using that name plus Style as the key.
 */
using System.Windows.Controls;
using SyriNex.WPF.Styles;

namespace SyriNex.WPF;

public class CryControl<T> : ContentControl
{
    public CryControl(){
        // An unregistered name or a missing key throws here, during construction.
        Style = StyleLoaderHelper.GetStyle(typeof(T).Name, typeof(T).Name + "Style");
        ApplyTemplate();
    }
}
