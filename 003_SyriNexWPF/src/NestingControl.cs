/*
 * Root control of the nesting tree. It holds a collection of INestItem entries such as GroupNest,
 * CheckBoxNest and TextBoxNest and renders them with a style loaded by name from the styles
 * helper.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using SyriNex.WPF.Styles;

#region NAMESPACE
namespace SyriNex.WPF
{
    /// <summary>
    /// Elements written between the control's XAML tags are added to Items.
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class NestingControl : ContentControl
    {
        /// <summary>
        /// <para>Type: <see cref="ObservableCollection{T}"/></para>
        /// <para>Element 1: <see cref="INestItem"/></para>
        /// This is the <see cref="ObservableCollection{T}"/> containing the items for the "NestingControl".
        /// </summary>
        public ObservableCollection<INestItem> Items
        {
            get { return (ObservableCollection<INestItem>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(nameof(Items), typeof(ObservableCollection<INestItem>), typeof(NestingControl), new PropertyMetadata());

        /// <summary>
        /// Constructor of the "NestingControl". Sets up the components of the group box and initializes the <see cref="ObservableCollection{T}"/>.
        /// </summary>
        public NestingControl()
        {
            // Each instance gets its own collection because the property's metadata has no default
            // value.
            Items = new ObservableCollection<INestItem>();

            // Sets the style of the Control
            Style = StyleLoaderHelper.GetStyle(nameof(NestingControl), "NestingControlStyle");

            // Builds the template immediately, so it exists right after construction.
            ApplyTemplate();
        }
    }
}
#endregion
