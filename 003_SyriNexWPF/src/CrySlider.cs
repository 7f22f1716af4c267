/*
 * A slider control whose position is given by Value, a bindable double.
 */
using System.Windows;

#region NAMESPACE

namespace SyriNex.WPF
{
    public class CrySlider : CryControl<CrySlider>
    {

        /// <summary>
        /// This is the current value of the slider. The same is done to on the progress bar as well separately.
        /// It should be updated and binded. This tells the slider visually where the cursor is.
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        /// <summary>
        /// Defaults to 0; no minimum, maximum or coercion is applied here, so any double is
        /// accepted.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double), typeof(CrySlider), new PropertyMetadata(0d));
    }
}

#endregion
