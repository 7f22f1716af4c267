/*
 * Menu entry control whose image, title, style, selection state, colors and command are dependency
 * properties, so its XAML and callers can bind to them. A click reaching Button_Click becomes a
 * bubbling Pressed routed event that ancestors can handle. The control itself does not run
 * PressedCommand.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SyriNex.WPF.Menu;

/// <summary>
/// Interaction logic for CryMenuItem.xaml
/// </summary>
public partial class CryMenuItem : UserControl, ICryMenuItem
{
    #region DependencyProps
    public static DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(Uri), typeof(CryMenuItem), new PropertyMetadata(null));

    public static DependencyProperty ShowImageProperty = DependencyProperty.Register("ShowImage", typeof(bool), typeof(CryMenuItem), new PropertyMetadata(true));

    /// <summary>
    /// Title has no metadata, so it starts as null.
    /// </summary>
    public static DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(CryMenuItem));

    public static DependencyProperty ItemStyleProperty = DependencyProperty.Register("ItemStyle", typeof(MenuItemStyle), typeof(CryMenuItem), new PropertyMetadata(MenuItemStyle.DEFAULT));

    public static DependencyProperty SelectedProperty = DependencyProperty.Register("Selected", typeof(bool), typeof(CryMenuItem), new PropertyMetadata(false));

    /// <summary>
    /// Brush defaults in metadata are single instances shared by every menu item, so changing one
    /// default brush affects all items that have not set their own.
    /// </summary>
    public static DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Brush), typeof(CryMenuItem), new PropertyMetadata(new SolidColorBrush(Colors.RoyalBlue)));

    public static DependencyProperty HighlightColorProperty = DependencyProperty.Register("HighlightColor", typeof(Brush), typeof(CryMenuItem), new PropertyMetadata(Extensions.BrushFromHex("#FF454545")));

    public static DependencyProperty PressedColorProperty = DependencyProperty.Register("PressedColor", typeof(Brush), typeof(CryMenuItem), new PropertyMetadata(Extensions.BrushFromHex("#FF252525")));

    /// <summary>
    /// PressedCommand has no default and stays null until it is set or bound.
    /// </summary>
    public static DependencyProperty PressedCommandProperty = DependencyProperty.Register("PressedCommand", typeof(CryCommand), typeof(CryMenuItem));
    #endregion

    #region Events

    [Category("Behaviour")]
    [Browsable(true)]

    public event RoutedEventHandler Pressed {
        // The CLR event wraps AddHandler, so subscribers also get Pressed when it bubbles up from
        // a nested CryMenuItem.
        add { AddHandler(PressedEvent, value); }
        remove { RemoveHandler(PressedEvent, value); }
    }

    /// <summary>
    /// Bubble routing carries Pressed from this item up through its ancestors, so one handler on a
    /// parent can serve every item.
    /// </summary>
    public static readonly RoutedEvent PressedEvent = EventManager.RegisterRoutedEvent("Pressed", RoutingStrategy.Bubble, 
    typeof(RoutedEventHandler), typeof(CryMenuItem));
    #endregion

    #region Properties

    public Uri? Image {
        get => (Uri?)GetValue(ImageProperty);
        set => SetValue(ImageProperty, value);
    }

    public bool ShowImage {
        get => (bool)GetValue(ShowImageProperty);
        set => SetValue(ShowImageProperty, value);
    }

    public string? Title {
        // An unset Title casts to null without throwing.
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public MenuItemStyle ItemStyle {
        get => (MenuItemStyle)GetValue(ItemStyleProperty);
        set => SetValue(ItemStyleProperty, value);
    }

    public bool Selected {
        get => (bool)GetValue(SelectedProperty);
        set => SetValue(SelectedProperty, value);
    }

    public Brush SelectedColor {
        get => (Brush)GetValue(SelectedColorProperty);
        set => SetValue(SelectedColorProperty, value);
    }

    public Brush HighlightColor {
        get => (Brush)GetValue(HighlightColorProperty);
        set => SetValue(HighlightColorProperty, value);
    }

    public Brush PressedColor{
        get => (Brush)GetValue(PressedColorProperty);
        set => SetValue(PressedColorProperty, value);
    }

    public CryCommand PressedCommand {
        get => (CryCommand)GetValue(PressedCommandProperty);
        set => SetValue(PressedCommandProperty, value);
    }
    #endregion

    public CryMenuItem()
    {
        // Loads the control's XAML, which builds its visual tree and hooks up its event handlers.
        InitializeComponent();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        RaiseButtonClickedEvent();
    }

    private void RaiseButtonClickedEvent()
    {
        // RaiseEvent sets this control as the source. A handler that marks the arguments Handled
        // stops the bubbling.
        RaiseEvent(new RoutedEventArgs(PressedEvent));
    }
}
