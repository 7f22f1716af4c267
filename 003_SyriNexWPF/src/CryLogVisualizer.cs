/*
 * Displays log output through a template loaded by name from the styles helper. The Logger
 * property holds the MvvMLogHandler for that template and is null until set.
 */
using SyriNex.MVVM;
using SyriNex.WPF.Styles;
using System.Windows;
using System.Windows.Controls;

#region NAMESPACE

namespace SyriNex.WPF
{
    public class CryLogVisualizer : ContentControl
    {
        /// <summary>
        /// <para>Type: <see cref="MvvMLogHandler"/></para>
        /// This is the private log handler for logging into the UI.
        /// </summary>
        public MvvMLogHandler Logger
        {
            get { return (MvvMLogHandler)GetValue(LoggerProperty); }
            set { SetValue(LoggerProperty, value); }
        }
        public static readonly DependencyProperty LoggerProperty = DependencyProperty.Register(nameof(Logger), typeof(MvvMLogHandler), typeof(CryLogVisualizer), new PropertyMetadata(null));


        /// <summary>
        /// Constructor. This starts up the log and loads the theme until I make them load automatically.
        /// </summary>
        public CryLogVisualizer()
        {
            // These three are local values, which take precedence over style setters, so the
            // loaded style cannot change this background, border thickness or border brush.
            Background = StaticValues.BackgroundDefaultColor;
            BorderThickness = new Thickness(1);
            BorderBrush = StaticValues.BorderDefaultColor;

            // Sets the style of the Control
            Style = StyleLoaderHelper.GetStyle(nameof(CryLogVisualizer), "CryLogVisualizerStyle");
            ApplyTemplate();
        }
    }
}

#endregion
