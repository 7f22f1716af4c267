/*
 * Implements a button as a UserControl. Dependency properties carry its content, text size, corner
 * radius, margins and the brushes for its normal, highlight, pressed and focus looks. The
 * constructor points DataContext at the control, so bindings in its markup that have no explicit
 * source read these properties. The mouse handlers keep IsPressed in step with the pointer.
 * ButtonClicked is raised when the left button is released inside the control's bounds, or when
 * Enter or Space is released while the control receives key events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace SyriNex.WPF
{
    [ContentProperty("Child")]
    public partial class CryButton : UserControl
    {
        #region Dependency Properties
        // Dependency Property for Content
        public static DependencyProperty ChildProperty = DependencyProperty.Register("Child",
            typeof(object),
            typeof(CryButton),
            new PropertyMetadata(null));
        /// <summary>
        /// Registered with a null default. Because the class's ContentProperty attribute names
        /// Child, markup written between the control's tags is assigned here rather than to the
        /// inherited Content property.
        /// </summary>
        [Description("Child"), Category("Options")]
        public object Child
        {
            get => GetValue(ChildProperty);
            set => SetValue(ChildProperty, value);
        }

        // Dependency Property for the TextSize
        public static DependencyProperty TextSizeProperty = DependencyProperty.Register("TextSize",
            typeof(double),
            typeof(CryButton),
            new PropertyMetadata((double)12));
        /// <summary>
        /// The default is written as a double because the metadata default must match the
        /// registered type; an int 12 would make registration throw.
        /// </summary>
        [Description("TextSize"), Category("Options")]
        public double TextSize
        {
            get => (double)GetValue(TextSizeProperty);
            set => SetValue(TextSizeProperty, value);
        }

        // Dependency Property for the CornerRadius
        public static DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius",
            typeof(CornerRadius),
            typeof(CryButton),
            new PropertyMetadata(new CornerRadius()));
        /// <summary>
        /// The default CornerRadius has all four radii zero, giving square corners; the default
        /// content margin below is 3 on each side.
        /// </summary>
        [Description("CornerRadius"), Category("Options")]
        [Browsable(true)]
        public CornerRadius CornerRadius
        {
            get => (System.Windows.CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        // Dependency Property for the Content Margin
        public static DependencyProperty ContentMarginProperty = DependencyProperty.Register("ContentMargin",
            typeof(Thickness),
            typeof(CryButton),
            new PropertyMetadata(new Thickness(3)));
        [Description("ContentMargin"), Category("Options")]
        [Browsable(true)]
        public Thickness ContentMargin
        {
            get => (Thickness)GetValue(ContentMarginProperty);
            set => SetValue(ContentMarginProperty, value);
        }
        #endregion

        #region Dependency Properties Colors
        /// <summary>
        /// This field and the Background property hide the members inherited from Control under the
        /// same name. It is registered as object, so any value is accepted; the default is an
        /// opaque grey with each channel at 45.
        /// </summary>
        public static DependencyProperty BackgroundProperty = DependencyProperty.Register("Background",
            typeof(object),
            typeof(CryButton),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0xFF, 45, 45, 45))));
        [Description("Background"), Category("Colors")]
        [Browsable(true)]
        public object Background
        {
            get => GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }

        /// <summary>
        /// Also hides the inherited BorderBrush; the default is opaque grey at 50 per channel.
        /// </summary>
        public static DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush",
            typeof(Brush),
            typeof(CryButton),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0xFF, 50, 50, 50))));
        [Description("BorderBrush"), Category("Colors")]
        [Browsable(true)]
        public Brush BorderBrush
        {
            get => (Brush)GetValue(BorderBrushProperty);
            set => SetValue(BorderBrushProperty, value);
        }

        /// <summary>
        /// The default grey at 38 per channel is slightly darker than the BorderBrush default.
        /// </summary>
        public static DependencyProperty BorderHighlightColorProperty = DependencyProperty.Register("BorderHighlightColor",
            typeof(Brush),
            typeof(CryButton),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0xFF, 38, 38, 38))));
        [Description("BorderHighlightColor"), Category("Colors")]
        [Browsable(true)]
        public Brush BorderHighlightColor
        {
            get => (Brush)GetValue(BorderHighlightColorProperty);
            set => SetValue(BorderHighlightColorProperty, value);
        }

        public static DependencyProperty BorderPressedColorProperty = DependencyProperty.Register("BorderPressedColor",
            typeof(Brush),
            typeof(CryButton),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0xFF, 43, 43, 43))));
        [Description("BorderPressedColor"), Category("Colors")]
        [Browsable(true)]
        public Brush BorderPressedColor
        {
            get => (Brush)GetValue(BorderPressedColorProperty);
            set => SetValue(BorderPressedColorProperty, value);
        }

        /// <summary>
        /// Hides the inherited BorderThickness and defaults to zero on every side.
        /// </summary>
        public static DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness",
            typeof(Thickness),
            typeof(CryButton),
            new PropertyMetadata(new Thickness(0)));
        [Description("BorderThickness"), Category("Colors")]
        [Browsable(true)]
        public Thickness BorderThickness
        {
            get => (Thickness)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        /// <summary>
        /// Defaults to the shared, frozen Brushes.SteelBlue instance.
        /// </summary>
        public static DependencyProperty FocusColorProperty = DependencyProperty.Register("FocusColor",
            typeof(Brush),
            typeof(CryButton),
            new PropertyMetadata(Brushes.SteelBlue));
        [Description("FocusColor"), Category("Colors")]
        [Browsable(true)]
        public Brush FocusColor
        {
            get => (Brush)GetValue(FocusColorProperty);
            set => SetValue(FocusColorProperty, value);
        }

        /// <summary>
        /// Typed as object like Background. The default grey at 82 is lighter than the Background
        /// default of 45, and the pressed default below sits between them at 53.
        /// </summary>
        public static DependencyProperty HighlightColorProperty = DependencyProperty.Register("HighlightColor",
            typeof(object),
            typeof(CryButton),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0xFF, 82, 82, 82))));
        [Description("HighlightColor"), Category("Colors")]
        [Browsable(true)]
        public object HighlightColor
        {
            get => GetValue(HighlightColorProperty);
            set => SetValue(HighlightColorProperty, value);
        }

        public static DependencyProperty PressedColorProperty = DependencyProperty.Register("PressedColor",
            typeof(object),
            typeof(CryButton),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0xFF, 53, 53, 53))));
        [Description("PressedColor"), Category("Colors")]
        [Browsable(true)]
        public object PressedColor
        {
            get => GetValue(PressedColorProperty);
            set => SetValue(PressedColorProperty, value);
        }

        /// <summary>
        /// Defaults to false. The mouse handlers below write it, and its public setter lets callers
        /// set it too.
        /// </summary>
        public static DependencyProperty IsPressedProperty = DependencyProperty.Register("IsPressed",
            typeof(bool),
            typeof(CryButton),
            new PropertyMetadata(false));
        public bool IsPressed
        {
            get => (bool)GetValue(IsPressedProperty);
            set => SetValue(IsPressedProperty, value);
        }
        #endregion

        #region Events
        /// <summary>
        /// Starts as an empty delegate, so the handlers can invoke it without a null check.
        /// Removing every subscriber with -= still leaves the empty one.
        /// </summary>
        [Category("Options")]
        [Browsable(true)]
        public event EventHandler ButtonClicked = delegate { };
        #endregion

        #region Constructor
        public CryButton()
        {
            try
            {
                // Pointing DataContext at the control makes source-less bindings resolve to its
                // own properties. It also stops the control from inheriting its parent's
                // DataContext.
                this.DataContext = this;
                InitializeComponent();

                // Once the markup has loaded, removes any bindings on these four properties, so
                // each reverts to its style or default value.
                BindingOperations.ClearBinding(this, BorderThicknessProperty);
                BindingOperations.ClearBinding(this, BorderBrushProperty);
                BindingOperations.ClearBinding(this, HorizontalContentAlignmentProperty);
                BindingOperations.ClearBinding(this, VerticalContentAlignmentProperty);
            }
            catch
            {
                // Rethrows the exception unchanged with its stack trace; the catch adds no
                // handling.
                throw;
            }
        }
        #endregion

        #region Mouse Events
        /// <summary>
        /// Builds a rectangle from the control's actual size in its own coordinates and tests the
        /// pointer against it. A release dragged off the control therefore only clears IsPressed.
        /// On a 100×30 button, a release at (40,12) clicks and one at (120,12) does not. IsPressed
        /// is not consulted, so a press that began elsewhere and ends over the control also counts.
        /// </summary>
        private void This_PreviewMouseLeftUp(object sender, MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            // Only invoke ButtonClicked, if the mouse is over the button.
            Rect rc = new Rect(0, 0, ActualWidth, ActualHeight);
            var mousePos = Mouse.GetPosition(this);
            if (rc.Contains(mousePos))
                ButtonClicked(this, e);
            // Cleared after ButtonClicked runs, so subscribers still see IsPressed as it was
            // during the press.
            IsPressed = false;
        }

        /// <summary>
        /// Fires for any mouse button, so a right-button press also sets IsPressed; the empty catch
        /// swallows exceptions.
        /// </summary>
        private void This_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseDown(e);
                IsPressed = true;
            }
            catch
            {

            }
        }

        private void This_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseUp(e);
                IsPressed = false;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Clearing on leave keeps the pressed state from persisting when the pointer exits while a
        /// button is held.
        /// </summary>
        private void This_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                base.OnMouseLeave(e);
                IsPressed = false;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Releasing Enter or Space raises ButtonClicked with the KeyEventArgs as its argument.
        /// IsPressed is left untouched, and the empty catch swallows any exception a subscriber
        /// throws.
        /// </summary>
        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter || e.Key == Key.Space)
                    ButtonClicked(this, e);
            }
            catch
            {

            }
        }
        #endregion
    }
}
