/*
 * Values the whole updater shares: the program's folder (ending in a separator, so file names are
 * appended directly), the branch and project to update (settled by App.Init from configs.cfg and
 * the BRANCH= and PROJECT= start arguments), the update server's host (SERVER=), the branch names
 * a BRANCH= argument may take, and the SyriNex.WPF assembly that App loads and MainWindow creates
 * its log from.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UpdaterWPF
{
    internal static class UpdaterProperties
    {
        internal static string m_sUpdaterPath = AppDomain.CurrentDomain.BaseDirectory;

        internal static string m_sBranch = "STABLE";

        internal static string m_sProject = "DordaTor";

        internal static string m_sServer = "updates.example";

        internal static List<string> lsValidBranches = new List<string> { "ALPHA", "BETA", "CUTTING_EDGE", "STABLE" };
    }

    internal static class Assemblys
    {
        internal static Assembly xSyriNexWPF;
    }
}
