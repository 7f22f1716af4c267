/*
 * Marks an entry of the nesting control (GroupNest, CheckBoxNest, TextBoxNest): NestingControl and
 * GroupNest hold them in their Items, and the data templates pick the look by the entry's type.
 */
namespace SyriNex.WPF
{
    public interface INestItem
    {
    }
}
