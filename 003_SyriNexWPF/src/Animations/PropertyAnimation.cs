/*
 * Animates one double dependency property of a WPF element by scaling a target value with the base
 * animation's progress and posting the result to the element's dispatcher.
 */
using System;
using System.Windows;

namespace SyriNex.WPF.Animations
{
    public class PropertyAnimation : Animation
    {
        private FrameworkElement m_xElement;
        private DependencyProperty m_xProperty;
        private double m_dFinish;
        private double m_dTempVal;

        public PropertyAnimation(FrameworkElement xElement, DependencyProperty xProperty, double dFinish, int iLength = 2000) : base(iLength)
        {
            m_xElement = xElement;
            m_xProperty = xProperty;
            m_dFinish = dFinish;
        }

        public override void Update()
        {
            try
            {
                // Interpolation starts at zero, not at the current value: a finish of 200 at
                // progress 0.5 sets 100.
                m_dTempVal = m_dFinish * this.Progress;
                m_xElement.Dispatcher.BeginInvoke(new Action(() => m_xElement.SetValue(m_xProperty, m_dTempVal)));
            }
            catch
            {
                throw;
            }
        }
    }
}
