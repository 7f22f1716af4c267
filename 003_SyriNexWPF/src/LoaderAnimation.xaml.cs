/*
 * Shows a spinning image while IsRunning is true and hides it when IsRunning is false. A change to
 * IsRunning calls Start or Stop. These attach or remove an endless rotation on the ImageTransform
 * declared in the markup and set the control's visibility.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

#region NAMESPACE

namespace SyriNex.WPF
{
    public partial class LoaderAnimation : UserControl
    {

        #region EVENTS

        public event PropertyChangedEventHandler PropertyChanged = (sender, e) => { };

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Type: <see cref="bool"/>
        /// <para>Weather the animation is running or not</para>
        /// </summary>
        public bool IsRunning
        {
            get { return (bool)GetValue(IsRunningProperty); }
            set { SetValue(IsRunningProperty, value); }
        }
        /// <summary>
        /// The callback runs only when the value actually changes, so a new control keeps its
        /// default visibility and a still image until IsRunning is first set.
        /// </summary>
        public static readonly DependencyProperty IsRunningProperty = DependencyProperty.Register(nameof(IsRunning), typeof(bool), typeof(LoaderAnimation), new PropertyMetadata(false, IsRunningChanged));
        public static void IsRunningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LoaderAnimation LoaderAnimation)
            {
                // Any value other than true, including a cleared value, stops the animation.
                if (e.NewValue is bool isRunning && isRunning)
                {
                    LoaderAnimation.Start();
                }
                else
                {
                    LoaderAnimation.Stop();
                }
            }
        }

        #endregion


        #region METHODS

        /// <summary>
        /// Constructor. Initializes the Chore Animation component for visualization
        /// </summary>
        public LoaderAnimation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts the Chore Animation for visualization
        /// </summary>
        public void Start()
        {
            Visibility = Visibility.Visible;
            // Rotates from 0 to 360 degrees every 1500 ms, which is 240 degrees per second, and
            // repeats forever.
            DoubleAnimation doubleAnimation = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromMilliseconds(1500)))
            {
                RepeatBehavior = RepeatBehavior.Forever,
            };
            // BeginAnimation replaces any animation already on Angle, so calling Start twice
            // restarts the turn from 0.
            ImageTransform.BeginAnimation(RotateTransform.AngleProperty, doubleAnimation);
        }

        /// <summary>
        /// Stops the Chore Animation for visualization
        /// </summary>
        public void Stop()
        {
            // Passing null removes the animation, so Angle falls back to its base value; Hidden
            // keeps the control's layout space, unlike Collapsed.
            ImageTransform.BeginAnimation(RotateTransform.AngleProperty, null);
            Visibility = Visibility.Hidden;
        }

        #endregion
    }
}

#endregion
