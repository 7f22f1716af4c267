using System;
using System.Linq;

namespace SyriNex.Network.Protocols
{
    /// <summary>
    /// Send progression commands.
    /// </summary>
    public class ProgressionRoutine
    {
        #region Properties
        /// <summary>
        /// Current index of the function.
        /// </summary>
        private int m_iProgress = 0;
        /// <summary>
        /// Gives access to the progress value.
        /// </summary>
        public (int Current, int Total) Progress => (m_iProgress + 1, axProgressionFuncs.Length);
        /// <summary>
        /// Gives access to the current state.
        /// </summary>
        public ProgressState State { get; private set; }
        /// <summary>
        /// The identification of the routine.
        /// </summary>
        public Guid ID { get; private set; } = Guid.NewGuid();
        #endregion

        /// <summary>
        /// Switches the function
        /// </summary>
        /// <param name="axFuncs"></param>
        public virtual void SetFuncs(Func<object, object[]>[] axFuncs)
        {
            try
            {
                axProgressionFuncs = axFuncs;
                m_iProgress = 0;
            }
            catch { throw; }
        }
        /// <summary>
        /// Checks, wether the reserved data is correct to evaluate.
        /// </summary>
        /// <param name="sReservedData"></param>
        /// <returns></returns>
        public virtual bool EvaluateData(string sReservedData)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(sReservedData))
                    return false;
                string[] asSplit = sReservedData.Split('|', StringSplitOptions.RemoveEmptyEntries);
                if (asSplit.Count() != 2 || !Guid.TryParse(asSplit[0], out Guid xID))
                    return false;
                if (xID != this.ID)
                    return false;
                return true;
            }
            catch { throw; }
        }
        /// <summary>
        /// Invokes the current step and advances to the next one.
        /// </summary>
        public virtual object HandleProgress(object[] axParams = null)
        {
            try
            {
                // Check wether it has to process.
                if (axProgressionFuncs.Count() <= m_iProgress)
                    return null;
                // Process next step and return control.
                object[] axResult = axProgressionFuncs[m_iProgress].Invoke(axParams);
                // increment control flag.
                m_iProgress++;
                // Check finished state.
                if (axProgressionFuncs.Count() == m_iProgress)
                    State = ProgressState.Finished;
                // Return result of the current method.
                return axResult;
            }
            catch { throw; }
        }

        /// <summary>
        /// Stores the function list.
        /// </summary>
        private Func<object, object[]>[] axProgressionFuncs = Array.Empty<Func<object, object[]>>();
    }
}
