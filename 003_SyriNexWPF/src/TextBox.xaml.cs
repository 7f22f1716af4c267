/*
 * Wraps a plain TextBox and an optional clickable side button in one bordered control, exposing
 * their look and text as dependency properties that the XAML binds to by element name. Text flows
 * both ways with the inner box on every keystroke, and each change raises TextChanged. The button
 * raises TextBoxButtonClicked on mouse release and swaps its background while hovered.
 * SelectionStart and Focus push state into the inner box, so callers move the caret and focus
 * through this control rather than through UITextBox.
 */
using SyriNex.WPF.Styles;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SyriNex.WPF
{
    /// <summary>
    /// Interaction logic for TextBox.xaml
    /// </summary>
    public partial class TextBox : UserControl
    {
        /// <summary>
        /// Both events start with an empty handler, so raising them never needs a null check, even
        /// with no subscribers.
        /// </summary>
        public event EventHandler TextChanged = (d, e) => { };
        public event EventHandler TextBoxButtonClicked = (d, e) => { };

        /// <summary>
        /// Bound two-way to the inner TextBox with UpdateSourceTrigger=PropertyChanged, so this
        /// value follows each keystroke, not just loss of focus.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        /// <summary>
        /// The callback raises TextChanged for every new value, whether it came from typing or from
        /// code. It runs only on an actual change, so assigning the same string again raises
        /// nothing.
        /// </summary>
        public static DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata("", (d, e) =>
            {
                ((TextBox)d).TextChanged(((TextBox)d), EventArgs.Empty);
            }));

        /// <summary>
        /// Declared with the same name as the inherited Control property, so code typed as
        /// TextBox uses this one while code typed as Control reaches the inherited one. The same
        /// holds for Foreground, BorderThickness and BorderBrush below.
        /// </summary>
        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }
        public static DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(TextBox), new PropertyMetadata(StaticValues.BackgroundDefaultColor));

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }
        public static DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBox), new PropertyMetadata(System.Windows.Media.Brushes.White));

        public Brush CaretBrush
        {
            get { return (Brush)GetValue(CaretBrushProperty); }
            set { SetValue(CaretBrushProperty, value); }
        }
        public static DependencyProperty CaretBrushProperty =
            DependencyProperty.Register("CaretBrush", typeof(Brush), typeof(TextBox), new PropertyMetadata(System.Windows.Media.Brushes.White));

        public int SelectionStart
        {
            get { return (int)GetValue(SelectionStartProperty); }
            set { SetValue(SelectionStartProperty, value); }
        }
        /// <summary>
        /// Values flow only from this property into the inner box. Caret moves made by the user
        /// never update it, so setting the same number again does not move the caret back, because
        /// the callback does not run.
        /// </summary>
        public static DependencyProperty SelectionStartProperty =
            DependencyProperty.Register("SelectionStart", typeof(int), typeof(TextBox), new PropertyMetadata(0, (d, e) =>
            {
                if (e.NewValue is not int value)
                    return;
                ((TextBox)d).UITextBox.SelectionStart = value;
            }));

        [System.ComponentModel.Description("ButtonText")]
        [System.ComponentModel.Category("Options")]
        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }
        public static DependencyProperty ButtonTextProperty =
            DependencyProperty.Register("ButtonText", typeof(string), typeof(TextBox), new PropertyMetadata(">>"));

        [System.ComponentModel.Description("ButtonVisibility")]
        [System.ComponentModel.Category("Options")]
        public Visibility ButtonVisibility
        {
            get { return (Visibility)GetValue(ButtonVisibilityProperty); }
            set { SetValue(ButtonVisibilityProperty, value); }
        }
        /// <summary>
        /// Collapsed removes the button, and because its grid column is sized Auto, the text box
        /// then takes the full width. Hidden keeps the button's space.
        /// </summary>
        public static DependencyProperty ButtonVisibilityProperty =
            DependencyProperty.Register("ButtonVisibility", typeof(Visibility), typeof(TextBox), new PropertyMetadata(Visibility.Visible));

        [System.ComponentModel.Description("BorderThickness")]
        [System.ComponentModel.Category("Options")]
        public Thickness BorderThickness
        {
            get { return (Thickness)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public static DependencyProperty BorderThicknessProperty =
         DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(TextBox), new PropertyMetadata(new Thickness(1.0)));

        [System.ComponentModel.Description("BorderBrush")]
        [System.ComponentModel.Category("Options")]
        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }
        public static DependencyProperty BorderBrushProperty =
            DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(TextBox), new PropertyMetadata(StaticValues.BorderDefaultColor));

        [System.ComponentModel.Description("Corner Radius")]
        [System.ComponentModel.Category("Options")]
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
        public static DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(TextBox), new PropertyMetadata(StaticValues.DefaultCornerRadius));

        [System.ComponentModel.Description("Button Corner Radius")]
        [System.ComponentModel.Category("Options")]
        public CornerRadius ButtonCornerRadius
        {
            get { return (CornerRadius)GetValue(ButtonCornerRadiusProperty); }
            set { SetValue(ButtonCornerRadiusProperty, value); }
        }
        public static DependencyProperty ButtonCornerRadiusProperty =
            DependencyProperty.Register("ButtonCornerRadius", typeof(CornerRadius), typeof(TextBox), new PropertyMetadata(StaticValues.DefaultCornerRadius));

        [System.ComponentModel.Description("IsReadOnly")]
        [System.ComponentModel.Category("Options")]
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
        /// <summary>
        /// Only the inner TextBox reads this, so the side button stays clickable while it is true.
        /// </summary>
        public static DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextBox), new PropertyMetadata(false));


        public TextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hides UIElement.Focus and returns nothing. It focuses the control and then hands
        /// keyboard focus to the inner text box. A call through a base-typed reference runs the
        /// inherited version instead.
        /// </summary>
        new public void Focus()
        {
            base.Focus();
            UITextBox.Focus();
        }

        /// <summary>
        /// Fires on mouse release over the button border and passes the mouse arguments on as plain
        /// EventArgs.
        /// </summary>
        private void Border_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBoxButtonClicked.Invoke(this, e);
        }

        private void ButtonBorder_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ButtonBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF707070");
        }

        /// <summary>
        /// Restores the colour the XAML sets as the starting background, so the two must be kept in
        /// step or the button changes shade after its first hover.
        /// </summary>
        private void ButtonBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            ButtonBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF484848");
        }
    }
}
