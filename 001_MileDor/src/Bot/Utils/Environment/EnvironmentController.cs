/*
 * Reads processor facts when constructed and keeps a processor-affinity phrase, a string with one
 * '1' or '0' per logical processor. The constructor fills the core count from WMI's
 * Win32_Processor and the thread count from Environment.ProcessorCount. The thread count must be
 * known before GetAffinity builds its default or Validate checks a length. GetAffinity loads the
 * phrase lazily from the "envState:{...}" line of configs.cfg, falling back to all ones.
 * SetAffinity replaces the cached phrase and Save writes it back to that line. Every method logs a
 * failure, records it with the exception manager and rethrows a new Exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using SyriNex.Core;

namespace MileDor.Bot.Utils.Environment
{
    partial class EnvironmentController
    {
        #region Public Properties
        /// <summary>
        /// These are filled once by the constructor; the private setters keep other classes from
        /// changing them.
        /// </summary>
        internal int m_iCores { get; private set; }
        internal int m_iThreads { get; private set; }
        internal string m_sCPUName { get; private set; }
        #endregion

        /// <summary>
        /// Null until GetAffinity or SetAffinity runs. It is a cache: once set, GetAffinity does
        /// not read the file again.
        /// </summary>
        private string m_sProcessorAffinityPhrase;

        /// <summary>
        /// Get the count of cores and threads from the system.
        /// </summary>
        internal EnvironmentController()
        {
            try
            {
                // If any of these steps throws, the exception is rethrown, so no half-initialized
                // controller is returned.
                _GetCPUCores();
                _GetCPUThreads();
                _GetCPUName();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                // The new Exception carries only the text of the original, so callers see the base
                // Exception type and no InnerException.
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex); throw new Exception(ex.ToString());
            }
        }

        /// <summary>
        /// Get the count of cores.
        /// </summary>
        private void _GetCPUCores()
        {
            try
            {
                int iCores = 0;
                // WMI returns one object per physical processor package, so summing NumberOfCores
                // gives the machine total: two packages with 4 cores each give 8.
                using (ManagementObjectSearcher xSearcher = new ManagementObjectSearcher("Select * from Win32_Processor"))
                using (ManagementObjectCollection xItems = xSearcher.Get())
                foreach (ManagementObject item in xItems)
                {
                    using (item)
                    {
                        // If the property is missing, ToString or int.Parse throws, and that is
                        // rethrown as a failed construction.
                        iCores += int.Parse(item["NumberOfCores"].ToString());
                    }
                }
                m_iCores = iCores;
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex); throw new Exception(ex.ToString());
            }
        }

        /// <summary>
        /// Get the count of threads.
        /// </summary>
        private void _GetCPUThreads()
        {
            try
            {
                // This is the logical processor count, so 4 cores with two hardware threads each
                // give 8. Both the default phrase and Validate's length check use it.
                m_iThreads = System.Environment.ProcessorCount;
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex); throw new Exception(ex.ToString());
            }
        }

        /// <summary>
        /// Returns the processor affinity phrase.
        /// </summary>
        internal string GetAffinity()
        {
            try
            {
                // A whitespace-only cache counts as empty, so it triggers a reload.
                if (string.IsNullOrWhiteSpace(m_sProcessorAffinityPhrase))
                {
                    if (File.Exists(Globals.m_sBotPath + "configs.cfg"))
                    {
                        string[] asLines = File.ReadAllLines(Globals.m_sBotPath + "configs.cfg");
                        for (int i = 0; i < asLines.Count(); i++)
                        {
                            // Only the first "envState:" line is used. The braces match what Save
                            // writes around the phrase.
                            if (asLines[i].StartsWith("envState:"))
                            {
                                string sAffinity = asLines[i].GetStringPart('{', '}');
                                if (string.IsNullOrWhiteSpace(sAffinity))
                                {
                                    // An empty "{}" stops the search and falls through to the
                                    // all-ones default below.
                                    break;
                                }
                                else
                                {
                                    // The value from the file is cached as read; Validate is not
                                    // applied to it here.
                                    m_sProcessorAffinityPhrase = sAffinity;
                                    break;
                                }
                            }
                        }
                    }
                    if (string.IsNullOrWhiteSpace(m_sProcessorAffinityPhrase))
                    {
                        m_sProcessorAffinityPhrase = "";
                        // Builds one '1' per logical processor, so 8 threads give "11111111".
                        for (int i = 0; i < m_iThreads; i++)
                        {
                            m_sProcessorAffinityPhrase += "1";
                        }
                    }
                }
                return m_sProcessorAffinityPhrase;
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex); throw new Exception("Could not return the processor affinity phrase.");
            }
        }

        /// <summary>
        /// Sets the affinity.
        /// </summary>
        /// <param name="sPhrase">Phrase.</param>
        internal void SetAffinity(string sPhrase)
        {
            try
            {
                // Stores the phrase unchecked; Validate is the separate check, and nothing reaches
                // disk until Save.
                m_sProcessorAffinityPhrase = sPhrase;
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex); throw new Exception("Error while setting the affinity.");
            }
        }

        /// <summary>
        /// Validates the given phrase.
        /// </summary>
        /// <param name="sPhrase">Phrase.</param>
        /// <param name="acProcessorAffinity">Returning char array.</param>
        internal bool Validate(string sPhrase, out char[] acProcessorAffinity)
        {
            try
            {
                // The out value is assigned before any check, so callers get the characters even
                // when the result is false. A null phrase throws here and is rethrown.
                acProcessorAffinity = sPhrase.ToCharArray();
                for (int i = 0; i < sPhrase.Count(); i++)
                {
                    // Any character other than '0' or '1' fails, so "1021" is rejected.
                    if (sPhrase[i].ToString() != "1" && sPhrase[i].ToString() != "0")
                    {
                        return false;
                    }
                }
                // The length must equal m_iThreads exactly. With 8 threads, "1111" and "111111111"
                // both fail and "11110000" passes.
                if (acProcessorAffinity.Count() > m_iThreads || acProcessorAffinity.Count() < m_iThreads)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex); throw new Exception("Something went wrong while validating the new affinity.");
            }
        }

        /// <summary>
        /// Shows the System Stats in a messagebox.
        /// </summary>
        internal void ShowSettings()
        {
            try
            {
                // Shows the three values as one semicolon-separated line, for example
                // "4;8;<name>;".
                SyriNex.CryMessagebox.Create(m_iCores + ";" + m_iThreads + ";" + m_sCPUName + ";");
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex); throw new Exception("Error while showing the System Stats.");
            }
        }

        /// <summary>
        /// Saves the process affinity.
        /// </summary>
        internal void Save()
        {
            try
            {
                // ReadAllLines throws if configs.cfg is absent, and that is rethrown; Save does
                // not create the file.
                var lsConfigLines = File.ReadAllLines(Globals.m_sBotPath + "configs.cfg").ToList();
                if (lsConfigLines.Any(sLine => sLine.StartsWith("envState:")))
                {
                    for (int i = 0; i < lsConfigLines.Count(); i++)
                    {
                        if (lsConfigLines[i].StartsWith("envState:"))
                        {
                            // Only the first matching line is replaced, in the same
                            // "envState:{...}" form GetAffinity parses. A null phrase writes
                            // "envState:{}", which GetAffinity later treats as empty.
                            lsConfigLines[i] = "envState:{" + m_sProcessorAffinityPhrase + "}";
                            break;
                        }
                    }
                }
                else
                {
                    // The new line goes in at index 2. A file with fewer than two lines makes
                    // Insert throw ArgumentOutOfRangeException, which is rethrown.
                    lsConfigLines.Insert(2, "envState:{" + m_sProcessorAffinityPhrase + "}");
                }
                File.WriteAllLines(Globals.m_sBotPath + "configs.cfg", lsConfigLines);
                SyriNex.CryMessagebox.Create("Some of the changes from affinity only take effect after a bot restart, it is highly recommended to do so, but not necessary.");
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex); throw new Exception("Error while saving the process affinity.");
            }
        }
    }
}
