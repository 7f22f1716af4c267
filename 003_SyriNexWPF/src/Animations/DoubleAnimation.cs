/*
 * Slides a FrameworkElement's left margin from 0 toward a target in proportion to the animation's
 * Progress, keeping the other margin sides.
 */
using System;
using System.Windows;

namespace SyriNex.WPF.Animations {
    public class DoubleAnimation : Animation {

        private FrameworkElement m_xElement;
        private double m_dFinish;
        private double m_dTempVal;

        public DoubleAnimation(FrameworkElement xElement, double dFinish, int iLength = 2000) : base(iLength) {
            m_xElement = xElement;
            m_dFinish = dFinish;
        }

        public override void Update() {
            try {
                // For example, a finish of 200 at Progress 0.25 gives a left margin of 50; the
                // queued action reads the field when it runs, not this value.
                m_dTempVal = m_dFinish * Progress;
                m_xElement.Dispatcher.BeginInvoke(new Action(() => {
                    m_xElement.Margin = new Thickness(m_dTempVal, m_xElement.Margin.Top, m_xElement.Margin.Right, m_xElement.Margin.Bottom);
                }));
            } catch {
                throw;
            }
        }
    }
}
