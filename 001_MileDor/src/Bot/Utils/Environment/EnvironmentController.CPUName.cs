/*
 * The other half of EnvironmentController: the processor's name, read from WMI.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Reflection;

namespace MileDor.Bot.Utils.Environment
{
    partial class EnvironmentController
    {
        /// <summary>
        /// Get the name of the processors, parted by ", " where there are several.
        /// </summary>
        private void _GetCPUName()
        {
            try
            {
                List<string> lsNames = new List<string>();
                using (ManagementObjectSearcher xSearcher = new ManagementObjectSearcher("Select Name from Win32_Processor"))
                using (ManagementObjectCollection xItems = xSearcher.Get())
                foreach (ManagementObject item in xItems)
                {
                    using (item)
                    {
                        lsNames.Add(item["Name"].ToString().Trim());
                    }
                }
                m_sCPUName = string.Join(", ", lsNames);
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex); throw new Exception(ex.ToString());
            }
        }
    }
}
