/*
 * Fills a ProgressBar toward its Maximum in proportion to the animation's Progress, passing a
 * fixed length of 10000 to the base.
 */
using System;
using System.Windows.Controls;

namespace SyriNex.WPF.Animations {
    public class ProgressbarAnimation : Animation {

        private ProgressBar m_xCtrl;

        public ProgressbarAnimation(ProgressBar xCtrl) : base(10000) {
            m_xCtrl = xCtrl;
        }

        public override void Update() {
            try {
                double dValue = m_xCtrl.Maximum * Progress;
                // If Maximum times Progress is infinite, Value is set to 0 instead.
                m_xCtrl.Value = double.IsInfinity(dValue) ? .0 : dValue;
            } catch (Exception) {
                throw;
            }
        }
    }
}
