/*
 * Styled clickable control whose click is decided in code: a left-button release inside the
 * control's bounds, or an Enter or Space key release, raises the bubbling ButtonClicked event and
 * then runs the bound Command if it can execute. Mouse down sets IsPressed, and mouse up, mouse
 * leave or a left-button release clears it. Content goes in Child, and a set of brush, thickness
 * and size properties carry the appearance values. Errors in the mouse and key handlers go to
 * ExceptionManager instead of escaping the handler.
 */
using SyriNex.Core.LibTools;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Input;

namespace SyriNex.WPF
{
    /// <summary>
    /// Interaction logic for OldCryButton.xaml
    /// </summary>
    [ContentProperty(nameof(Child))]
    public partial class OldCryButton : UserControl
    {
        /// <summary>
        /// Bubbling routed event, so a parent element can handle clicks from any OldCryButton
        /// inside it; it is raised only by RaiseButtonClickedEvent.
        /// </summary>
        public static readonly RoutedEvent ButtonClickedEvent = EventManager.RegisterRoutedEvent(
            "ButtonClicked",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(OldCryButton)
            );

        /// <summary>
        /// CLR wrapper that attaches and detaches handlers on the routed event, so handlers added
        /// here and those added through AddHandler go to the same place.
        /// </summary>
        [Browsable(true)]
        [Category("Behaviour")]
        public event RoutedEventHandler ButtonClicked
        {
            add => AddHandler(ButtonClickedEvent, value);
            remove => RemoveHandler(ButtonClickedEvent, value);
        }

        #region Command Content
        /// <summary>
        /// Command run after ButtonClicked is raised; when it is null, a click only raises the
        /// event.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command",
            typeof(ICommand),
            typeof(OldCryButton),
            new PropertyMetadata(null));

        [Bindable(true)]
        [Category("Action")]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Argument passed to Command.Execute; CanExecute is given CommandCanExecuteParameter
        /// instead, so the two can differ.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter",
            typeof(object),
            typeof(OldCryButton),
            new PropertyMetadata(null));

        [Bindable(true)]
        [Category("Action")]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public object? CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// Argument for Command.CanExecute only; if CanExecute returns false for it, the click
        /// still raises ButtonClicked but the command is skipped.
        /// </summary>
        public static readonly DependencyProperty CommandCanExecuteParameterProperty = DependencyProperty.Register(
            "CommandCanExecuteParameter",
            typeof(object),
            typeof(OldCryButton),
            new PropertyMetadata(null));

        [Bindable(true)]
        [Category("Action")]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public object? CommandCanExecuteParameter
        {
            get => GetValue(CommandCanExecuteParameterProperty);
            set => SetValue(CommandCanExecuteParameterProperty, value);
        }


        public static readonly DependencyProperty CommandTargetProperty = DependencyProperty.Register(
            "CommandTarget",
            typeof(IInputElement),
            typeof(OldCryButton),
            new PropertyMetadata(null));

        [Bindable(true)]
        [Category("Action")]
        public IInputElement CommandTarget
        {
            get => (IInputElement)GetValue(CommandTargetProperty);
            set => SetValue(CommandTargetProperty, value);
        }
        #endregion

        #region Custom Content
        /// <summary>
        /// Content of the button; the class's ContentProperty attribute makes markup placed between
        /// the control's tags land here.
        /// </summary>
        public static DependencyProperty ChildProperty = DependencyProperty.Register(
            "Child",
            typeof(object),
            typeof(OldCryButton),
            new PropertyMetadata(null));

        [Description(nameof(Child))]
        [Category("Options")]
        public object Child
        {
            get => GetValue(ChildProperty);
            set => SetValue(ChildProperty, value);
        }

        public static DependencyProperty TextSizeProperty = DependencyProperty.Register(
            "TextSize",
            typeof(double),
            typeof(OldCryButton),
            new PropertyMetadata(12d));

        [Description(nameof(TextSize))]
        [Category("Options")]
        public double TextSize
        {
            get => (double)GetValue(TextSizeProperty);
            set => SetValue(TextSizeProperty, value);
        }

        /// <summary>
        /// Defaults to square corners (radius 0); ContentMargin below defaults to 3 on every side
        /// and TextSize above to 12.
        /// </summary>
        public static DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
            "CornerRadius",
            typeof(CornerRadius),
            typeof(OldCryButton),
            new PropertyMetadata(new CornerRadius(0)));

        [Browsable(true)]
        [Description(nameof(CornerRadius))]
        [Category("Options")]
        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public static DependencyProperty ContentMarginProperty = DependencyProperty.Register(
            "ContentMargin", 
            typeof(Thickness), 
            typeof(OldCryButton),
            new PropertyMetadata(new Thickness(3)));

        [Browsable(true)]
        [Description(nameof(ContentMargin))]
        [Category("Options")]
        public Thickness ContentMargin
        {
            get => (Thickness)GetValue(ContentMarginProperty);
            set => SetValue(ContentMarginProperty, value);
        }

        /// <summary>
        /// Registered with OldCryButton as owner, so this is a property separate from the
        /// Background that Control declares, and the wrapper below hides the inherited one for code
        /// typed as OldCryButton; the default is opaque grey 45,45,45.
        /// </summary>
        public static DependencyProperty BackgroundProperty = DependencyProperty.Register(
            "Background",
            typeof(Brush), 
            typeof(OldCryButton),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 045, 045, 045))));

        [Browsable(true)]
        [Description(nameof(Background))]
        [Category("Colors")]
        public Brush Background
        {
            get => (Brush)GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }

        /// <summary>
        /// Like Background, this is its own property, separate from Control's BorderBrush; the
        /// constructor clears any binding on it.
        /// </summary>
        public static DependencyProperty BorderBrushProperty = DependencyProperty.Register(
            "BorderBrush",
            typeof(Brush), 
            typeof(OldCryButton),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 050, 050, 050))));

        [Browsable(true)]
        [Description(nameof(BorderBrush))]
        [Category("Colors")]
        public Brush BorderBrush
        {
            get => (Brush)GetValue(BorderBrushProperty);
            set => SetValue(BorderBrushProperty, value);
        }

        /// <summary>
        /// Default is opaque grey 38 per channel, and BorderPressedColor below defaults to 43, both
        /// darker than the fill defaults of 82 and 53.
        /// </summary>
        public static DependencyProperty BorderHighlightColorProperty = DependencyProperty.Register(
            "BorderHighlightColor", 
            typeof(Brush),
            typeof(OldCryButton),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 038, 038, 038))));

        [Browsable(true)]
        [Description(nameof(BorderHighlightColor))]
        [Category("Colors")]
        public Brush BorderHighlightColor
        {
            get => (Brush)GetValue(BorderHighlightColorProperty);
            set => SetValue(BorderHighlightColorProperty, value);
        }

        public static DependencyProperty BorderPressedColorProperty = DependencyProperty.Register(
            "BorderPressedColor", 
            typeof(Brush),
            typeof(OldCryButton),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 043, 043, 043)))
            );

        [Browsable(true)]
        [Description(nameof(BorderPressedColor))]
        [Category("Colors")]
        public Brush BorderPressedColor
        {
            get => (Brush)GetValue(BorderPressedColorProperty);
            set => SetValue(BorderPressedColorProperty, value);
        }

        /// <summary>
        /// Also its own property, separate from Control's BorderThickness, with a default of zero
        /// on every side; the constructor clears any binding on it.
        /// </summary>
        public static DependencyProperty BorderThicknessProperty = DependencyProperty.Register(
            "BorderThickness",
            typeof(Thickness), 
            typeof(OldCryButton),
            new PropertyMetadata(new Thickness(0)));

        [Browsable(true)]
        [Description(nameof(BorderThickness))]
        [Category("Colors")]
        public Thickness BorderThickness
        {
            get => (Thickness)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        public static DependencyProperty FocusColorProperty = DependencyProperty.Register(
            "FocusColor",
            typeof(Brush),
            typeof(OldCryButton),
            new PropertyMetadata(Brushes.SteelBlue));

        [Browsable(true)]
        [Description(nameof(FocusColor))]
        [Category("Colors")]
        public Brush FocusColor
        {
            get => (Brush)GetValue(FocusColorProperty);
            set => SetValue(FocusColorProperty, value);
        }

        /// <summary>
        /// Default is opaque grey 82 per channel, lighter than the 45 background default;
        /// PressedColor below defaults to 53.
        /// </summary>
        public static DependencyProperty HighlightColorProperty = DependencyProperty.Register(
            "HighlightColor", 
            typeof(Brush),
            typeof(OldCryButton),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 082, 082, 082))));

        [Browsable(true)]
        [Description(nameof(HighlightColor))]
        [Category("Colors")]
        public Brush HighlightColor
        {
            get => (Brush)GetValue(HighlightColorProperty);
            set => SetValue(HighlightColorProperty, value);
        }

        public static DependencyProperty PressedColorProperty = DependencyProperty.Register(
            "PressedColor", 
            typeof(Brush),
            typeof(OldCryButton),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 053, 053, 053))));

        [Browsable(true)]
        [Description(nameof(PressedColor))]
        [Category("Colors")]
        public Brush PressedColor
        {
            get => (Brush)GetValue(PressedColorProperty);
            set => SetValue(PressedColorProperty, value);
        }

        /// <summary>
        /// Set true by a mouse press and false by mouse up, mouse leave or a left-button release;
        /// key presses never change it.
        /// </summary>
        public static DependencyProperty IsPressedProperty = DependencyProperty.Register(
            "IsPressed",
            typeof(bool),
            typeof(OldCryButton),
            new PropertyMetadata(false));
        public bool IsPressed
        {
            get => (bool)GetValue(IsPressedProperty);
            set => SetValue(IsPressedProperty, value);
        }
        #endregion

        public OldCryButton()
        {
            try
            {
                InitializeComponent();

                // Once InitializeComponent has applied the markup, any binding on these four
                // properties is removed, so each falls back to lower-precedence sources such as
                // styles or the registered default; an exception in this setup is rethrown
                // unchanged.
                BindingOperations.ClearBinding(this, BorderThicknessProperty);
                BindingOperations.ClearBinding(this, BorderBrushProperty);
                BindingOperations.ClearBinding(this, VerticalContentAlignmentProperty);
                BindingOperations.ClearBinding(this, HorizontalContentAlignmentProperty);
            }
            catch { throw; }
        }

        /// <summary>
        /// Raises ButtonClicked first and runs Command second, so handlers see the click before the
        /// command; with a null Command the null-conditional chain yields null and ?? false skips
        /// execution.
        /// </summary>
        private void RaiseButtonClickedEvent()
        {
            RaiseEvent(new RoutedEventArgs(ButtonClickedEvent));

            if (Command?.CanExecute(CommandCanExecuteParameter) ?? false)
                Command.Execute(CommandParameter);
        }

        /// <summary>
        /// Handler for the preview left-button release: the click counts only when the pointer is
        /// inside the control's own bounds at release, regardless of where the press began.
        /// </summary>
        private void This_PreviewMouseLeftUp(object sender, MouseButtonEventArgs e)
        {
            OnPreviewMouseLeftButtonUp(e);

            // Bounds are in the control's own coordinates, matching Mouse.GetPosition(this); e.g.
            // on a 100x30 button a release at (50, 10) clicks, while one at (50, 35) or (-1, 10)
            // does not. IsPressed is cleared either way.
            Rect rect = new(0, 0, this.ActualWidth, this.ActualHeight);
            Point p = Mouse.GetPosition(this);

            if (rect.Contains(p))
            {
                RaiseButtonClickedEvent();
            }
            IsPressed = false;
        }

        /// <summary>
        /// Mouse press handler: sets IsPressed after forwarding to OnMouseDown, so if OnMouseDown
        /// throws, IsPressed stays unchanged; the exception is logged through
        /// ExceptionManager.AddException and is not rethrown.
        /// </summary>
        private void This_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                OnMouseDown(e);
                IsPressed = true;
            }
            catch (Exception ex)
            {
                ExceptionManager.AddException(ex);
            }
        }

        /// <summary>
        /// Clears IsPressed after OnMouseUp; as in the other mouse handlers, failures go to
        /// ExceptionManager.
        /// </summary>
        private void This_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                OnMouseUp(e);
                IsPressed = false;
            }
            catch (Exception ex)
            {
                ExceptionManager.AddException(ex);
            }
        }

        /// <summary>
        /// Leaving the control clears IsPressed, so dragging out and back in does not restore the
        /// pressed state until the next press.
        /// </summary>
        private void This_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                OnMouseLeave(e);
                IsPressed = false;
            }
            catch (Exception ex)
            {
                ExceptionManager.AddException(ex);
            }
        }

        /// <summary>
        /// Keyboard click: releasing Enter or Space takes the same click path with no bounds check
        /// and no IsPressed change; the non-short-circuit | gives the same result as || here.
        /// </summary>
        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter | e.Key == Key.Space)
                {
                    RaiseButtonClickedEvent();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.AddException(ex);
            }
        }
    }
}
