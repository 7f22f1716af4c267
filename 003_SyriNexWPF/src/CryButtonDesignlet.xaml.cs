/*
 * A ContentControl version of the same button, set up entirely in code. It declares the same
 * option and color properties; its constructor loads a resource dictionary from the SyriNex.WPF
 * assembly, applies the style stored under CryButtonDesignLetStyle and subscribes its own mouse
 * handlers. Pressing any mouse button sets IsPressed, and leaving or releasing clears it.
 * ButtonClicked is raised in the preview-up handler only while IsPressed is still true, so press
 * and release must both happen over the control with no exit in between. There is no key handler,
 * and DataContext is left alone.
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
    /// <summary>
    /// On a ContentControl this sends markup content to Child, so the inherited Content property
    /// stays unset unless it is assigned explicitly.
    /// </summary>
    [ContentProperty("Child")]
    public class CryButtonDesignlet : ContentControl
    {
        #region Dependency Properties
        // Dependency Property for Content
        public static DependencyProperty ChildProperty = DependencyProperty.Register("Child",
            typeof(object),
            typeof(CryButtonDesignlet),
            new PropertyMetadata(null));
        [Description("Child"), Category("Options")]
        public object Child
        {
            get => GetValue(ChildProperty);
            set => SetValue(ChildProperty, value);
        }

        // Dependency Property for the TextSize
        public static DependencyProperty TextSizeProperty = DependencyProperty.Register("TextSize",
            typeof(double),
            typeof(CryButtonDesignlet),
            new PropertyMetadata((double)12));
        /// <summary>
        /// Written as a double because the metadata default must match the registered type.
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
            typeof(CryButtonDesignlet),
            new PropertyMetadata(new CornerRadius()));
        [Description("CornerRadius"), Category("Options")]
        [Browsable(true)]
        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        // Dependency Property for the Content Margin
        public static DependencyProperty ContentMarginProperty = DependencyProperty.Register("ContentMargin",
            typeof(Thickness),
            typeof(CryButtonDesignlet),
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
        /// Registered as object, while the wrapper below casts to Brush, so reading Background
        /// succeeds only when a Brush or null is stored. The name hides Control.Background; the
        /// default is grey at 45 per channel.
        /// </summary>
        public static DependencyProperty BackgroundProperty = DependencyProperty.Register("Background",
            typeof(object),
            typeof(CryButtonDesignlet),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0xFF, 45, 45, 45))));
        [Description("Background"), Category("Colors")]
        [Browsable(true)]
        public Brush Background
        {
            get => (Brush)GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }

        /// <summary>
        /// Hides Control.BorderBrush; the default is grey at 50 per channel.
        /// </summary>
        public static DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush",
            typeof(Brush),
            typeof(CryButtonDesignlet),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0xFF, 50, 50, 50))));
        [Description("BorderBrush"), Category("Colors")]
        [Browsable(true)]
        public Brush BorderBrush
        {
            get => (Brush)GetValue(BorderBrushProperty);
            set => SetValue(BorderBrushProperty, value);
        }

        public static DependencyProperty BorderHighlightColorProperty = DependencyProperty.Register("BorderHighlightColor",
            typeof(Brush),
            typeof(CryButtonDesignlet),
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
            typeof(CryButtonDesignlet),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0xFF, 43, 43, 43))));
        [Description("BorderPressedColor"), Category("Colors")]
        [Browsable(true)]
        public Brush BorderPressedColor
        {
            get => (Brush)GetValue(BorderPressedColorProperty);
            set => SetValue(BorderPressedColorProperty, value);
        }

        /// <summary>
        /// Hides Control.BorderThickness and is zero on every side by default.
        /// </summary>
        public static DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness",
            typeof(Thickness),
            typeof(CryButtonDesignlet),
            new PropertyMetadata(new Thickness(0)));
        [Description("BorderThickness"), Category("Colors")]
        [Browsable(true)]
        public Thickness BorderThickness
        {
            get => (Thickness)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        public static DependencyProperty FocusColorProperty = DependencyProperty.Register("FocusColor",
            typeof(Brush),
            typeof(CryButtonDesignlet),
            new PropertyMetadata(Brushes.SteelBlue));
        [Description("FocusColor"), Category("Colors")]
        [Browsable(true)]
        public Brush FocusColor
        {
            get => (Brush)GetValue(FocusColorProperty);
            set => SetValue(FocusColorProperty, value);
        }

        /// <summary>
        /// Follows the Background pattern: stored as object and read back through a Brush cast; the
        /// default is grey at 82.
        /// </summary>
        public static DependencyProperty HighlightColorProperty = DependencyProperty.Register("HighlightColor",
            typeof(object),
            typeof(CryButtonDesignlet),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0xFF, 82, 82, 82))));
        [Description("HighlightColor"), Category("Colors")]
        [Browsable(true)]
        public Brush HighlightColor
        {
            get => (Brush)GetValue(HighlightColorProperty);
            set => SetValue(HighlightColorProperty, value);
        }

        /// <summary>
        /// Also stored as object and read as Brush; the default is grey at 53.
        /// </summary>
        public static DependencyProperty PressedColorProperty = DependencyProperty.Register("PressedColor",
            typeof(object),
            typeof(CryButtonDesignlet),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0xFF, 53, 53, 53))));
        [Description("PressedColor"), Category("Colors")]
        [Browsable(true)]
        public Brush PressedColor
        {
            get => (Brush)GetValue(PressedColorProperty);
            set => SetValue(PressedColorProperty, value);
        }

        /// <summary>
        /// The down handlers set it, and the up and leave handlers clear it. PreviewMouseUp reads
        /// it to decide whether a click happened.
        /// </summary>
        public static DependencyProperty IsPressedProperty = DependencyProperty.Register("IsPressed",
            typeof(bool),
            typeof(CryButtonDesignlet),
            new PropertyMetadata(false));
        public bool IsPressed
        {
            get => (bool)GetValue(IsPressedProperty);
            set => SetValue(IsPressedProperty, value);
        }
        #endregion

        #region Constructor
        public CryButtonDesignlet()
        {
            try
            {
                BindingOperations.ClearBinding(this, BorderThicknessProperty);
                BindingOperations.ClearBinding(this, BorderBrushProperty);
                BindingOperations.ClearBinding(this, HorizontalContentAlignmentProperty);
                BindingOperations.ClearBinding(this, VerticalContentAlignmentProperty);

                // Creating a ResourceDictionary and adding the external xaml data to it
                ResourceDictionary res = new ResourceDictionary()
                {
                    Source = new Uri("/SyriNex.WPF;component/Button/ButtonStyles.xaml", UriKind.RelativeOrAbsolute),
                };
                // Setting Source loads the dictionary from that assembly path, and a missing
                // resource makes the constructor throw. A key absent from the dictionary returns
                // null and leaves no explicit Style. Each instance builds its own dictionary.
                this.Style = (Style)res["CryButtonDesignLetStyle"];

                // Mouse Events
                this.MouseLeave += CryButtonDesignlet_MouseLeave;
                // Handlers are attached to both the tunnelling preview events and the bubbling
                // ones. WPF raises PreviewMouseUp before MouseUp, so the click is decided before
                // MouseUp clears the state again.
                this.PreviewMouseUp += CryButtonDesignlet_PreviewMouseUp;
                this.MouseUp += CryButtonDesignlet_MouseUp;
                this.PreviewMouseDown += CryButtonDesignlet_PreviewMouseDown;
                this.MouseDown += CryButtonDesignlet_MouseDown;
            }
            catch
            {
                // Rethrows unchanged with the original stack trace.
                throw;
            }
        }
        #endregion

        #region MouseEvents
        private void CryButtonDesignlet_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            IsPressed = true;
        }

        private void CryButtonDesignlet_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            IsPressed = false;
        }

        /// <summary>
        /// Runs first for every mouse button, so a right-button press also arms a click.
        /// </summary>
        private void CryButtonDesignlet_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            IsPressed = true;
        }

        /// <summary>
        /// Reads the state before clearing it, so a click needs a press that has lasted until now.
        /// For example, press over the control, drag out (leave clears IsPressed), drag back and
        /// release: wasPressed is false and nothing is raised. A press outside followed by a
        /// release over the control is ignored for the same reason.
        /// </summary>
        private void CryButtonDesignlet_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            bool wasPressed = IsPressed;
            IsPressed = false;
            if (wasPressed)
                ButtonClicked(this, e);
        }

        /// <summary>
        /// Leaving cancels the pending click, because the preview-up handler will then find
        /// IsPressed false.
        /// </summary>
        private void CryButtonDesignlet_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            IsPressed = false;
        }
        #endregion

        #region Events
        /// <summary>
        /// The empty-delegate initializer lets the preview-up handler invoke the event without
        /// checking for subscribers.
        /// </summary>
        [Category("Options")]
        [Browsable(true)]
        public event EventHandler ButtonClicked = delegate { };
        #endregion
    }
}
