/*
 * Prepares the process before the update window opens: it clears the previous log, stops running
 * DordaTor processes, extracts two embedded libraries into the per-user data folder and loads one of
 * them from bytes. Assembly resolution is hooked first, so dependencies the runtime cannot find on
 * disk are served from this executable's embedded resources. The branch is settled in order of
 * precedence: the value already in UpdaterProperties, then the config file's first line (only
 * while that value is STABLE), then BRANCH= and PROJECT= start arguments; SERVER= names the update
 * server's host. Failures are appended to UpdaterLog.txt, and the window opens only after every
 * step succeeded.
 */
using System;
using System.IO;
using System.Windows;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using SyriNex.Core;
using System.Security.Cryptography;
using System.Windows.Controls;
using Microsoft.CSharp;
using SyriNex.Network;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Diagnostics;
using System.Security.Principal;
using System.Windows.Media.Effects;

namespace UpdaterWPF
{
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Set to true only once setup has fully succeeded, just before the main window is created.
        /// </summary>
        internal static bool bReady = false;

        /// <summary>
        /// Ends with a backslash, so file names are appended directly, e.g. sAppDataPath +
        /// "SyriNex.WPF.dll".
        /// </summary>
        internal static string sAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\CryUpdater\";

        private void Init(object sender, StartupEventArgs e)
        {
            try
            {
                // Deleting the old log makes each run's log start empty, because every later write
                // appends.
                if (File.Exists(UpdaterProperties.m_sUpdaterPath + @"UpdaterLog.txt"))
                {
                    File.Delete(UpdaterProperties.m_sUpdaterPath + @"UpdaterLog.txt");
                }
                this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
                if (!Directory.Exists(sAppDataPath))
                {
                    Directory.CreateDirectory(sAppDataPath);
                }
                try
                {
                    // Process names are matched without the .exe extension; an empty array simply
                    // skips the loop.
                    Process[] processes = Process.GetProcessesByName("DordaTor");
                    foreach (Process p in processes)
                    {
                        p.Kill();
                    }
                }
                catch (Exception ex)
                {
                    // A failed kill is only logged, so setup continues even if a DordaTor process is
                    // still running.
                    File.AppendAllText(UpdaterProperties.m_sUpdaterPath + @"UpdaterLog.txt", ex.ToString() + Environment.NewLine);
                }

                // Both extractions run before the check so each is attempted; either returning
                // false ends the process with exit code 1.
                bool bWriteAnimatedGif = WriteDLL("WpfAnimatedGif.dll");
                bool bWriteSyriNexWpf = WriteDLL("SyriNex.WPF.dll");

                if (!(bWriteAnimatedGif && bWriteSyriNexWpf))
                {
                    System.Windows.MessageBox.Show("Something went wrong while setting up the updater, please delete the updater and start the Bot again.");
                    Environment.Exit(1);
                }

                // The handlers must be registered before the Assembly.Load below, so that
                // references of SyriNex.WPF missing from disk are resolved from embedded resources.
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnResolveAssembly);
                AppDomain.CurrentDomain.AssemblyLoad += new AssemblyLoadEventHandler(OnAssemblyLoad);
                // Loading from bytes leaves the extracted file unlocked and gives the assembly an
                // empty Location.
                Assemblys.xSyriNexWPF = Assembly.Load(File.ReadAllBytes(sAppDataPath + "SyriNex.WPF.dll"));

                if (UpdaterProperties.m_sBranch == "STABLE")
                {
                    // The relative path is resolved against the current working directory, not the
                    // updater folder.
                    if (File.Exists("configs.cfg"))
                    {
                        string[] sLines = File.ReadAllLines("configs.cfg");
                        if (sLines.Count() > 0 && sLines[0].Trim().StartsWith("[") && sLines[0].Trim().EndsWith("]"))
                        {
                            // Strips the enclosing brackets, e.g. a first line "[BETA]" yields
                            // "BETA".
                            UpdaterProperties.m_sBranch = sLines[0].Trim().Substring(1, sLines[0].Trim().Length - 2);
                        }
                    }
                }
                if (e.Args.Count() > 0)
                {
                    foreach (string sStartupArg in e.Args)
                    {
                        if (sStartupArg.StartsWith("BRANCH="))
                        {
                            // Splitting into at most two parts keeps any later '=' in the value,
                            // e.g. "PROJECT=a=b" gives "a=b".
                            string[] sArg = sStartupArg.Split(new string[] { "=" }, 2, StringSplitOptions.None);
                            // A branch argument is accepted only if it exactly matches an entry of
                            // lsValidBranches; otherwise the earlier choice stands.
                            if (sArg.Count() == 2 && UpdaterProperties.lsValidBranches.Any(sBranch => sBranch == sArg[1]))
                            {
                                // With several BRANCH= arguments, the last valid one wins,
                                // overriding the config file.
                                UpdaterProperties.m_sBranch = sArg[1];
                            }
                        }
                        else if (sStartupArg.StartsWith("PROJECT="))
                        {
                            string[] sArg = sStartupArg.Split(new string[] { "=" }, 2, StringSplitOptions.None);
                            if (sArg.Count() == 2)
                            {
                                // PROJECT= is taken without validation; an empty value after '='
                                // is also stored.
                                UpdaterProperties.m_sProject = sArg[1];
                            }
                        }
                        else if (sStartupArg.StartsWith("SERVER="))
                        {
                            // e.g. SERVER=127.0.0.1 for the stand-in in stubs/
                            UpdaterProperties.m_sServer = sStartupArg.Split(new string[] { "=" }, 2, StringSplitOptions.None)[1];
                        }
                    }
                }
                File.AppendAllText(UpdaterProperties.m_sUpdaterPath + @"UpdaterLog.txt", "Updating Branch:" + UpdaterProperties.m_sBranch + Environment.NewLine);

                bReady = true;

                this.MainWindow = new MainWindow();
                this.MainWindow.Show();
            }
            catch (Exception xSetupException)
            {
                // Setup errors are both logged and shown; no window is opened, so the process ends
                // with exit code 1 as it does when the libraries cannot be written.
                File.AppendAllText(UpdaterProperties.m_sUpdaterPath + @"UpdaterLog.txt", xSetupException.ToString() + Environment.NewLine);
                System.Windows.MessageBox.Show(xSetupException.ToString());
                Environment.Exit(1);
            }
        }
        /// <summary>
        /// Logs when an assembly whose name contains SyriNex or NewtonSoft.Json is loaded from the
        /// application's base directory rather than from embedded resources.
        /// </summary>
        private void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            try
            {
                // Dynamic assemblies have no file location, and reading Location on them throws,
                // so they are skipped first.
                if (args.LoadedAssembly.IsDynamic)
                {
                    return;
                }
                AssemblyName xReqName = args.LoadedAssembly.GetName();
                // Assemblies loaded from bytes have an empty Location, so those served by
                // OnResolveAssembly never reach the log line.
                if (args.LoadedAssembly.Location.StartsWith(AppDomain.CurrentDomain.BaseDirectory))
                {
                    if (xReqName.Name.Contains("SyriNex") || xReqName.Name.Contains("NewtonSoft.Json"))
                    {
                        File.AppendAllText(UpdaterProperties.m_sUpdaterPath + @"UpdaterLog.txt", $"Theoreticaly missing assembly: {args.LoadedAssembly.GetName().Name}{Environment.NewLine}");
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // The handler does not set Handled, so the exception still proceeds as unhandled
                // after being logged.
                File.AppendAllText(UpdaterProperties.m_sUpdaterPath + @"UpdaterLog.txt", e.Exception.ToString());
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }

        }
        /// <summary>
        /// Loads the assembly at sPath, then tries each directly referenced assembly by name,
        /// falling back to a same-named .dll in sAlternateSearchFolder; only one level of
        /// references is visited.
        /// </summary>
        private void LoadAssemblyRecursivly(string sPath, string sAlternateSearchFolder)
        {
            try
            {
                Assembly oAssembly = Assembly.LoadFrom(sPath);

                foreach (AssemblyName assemblyName in oAssembly.GetReferencedAssemblies())
                {
                    try
                    {
                        try
                        {
                            AppDomain.CurrentDomain.Load(assemblyName);
                        }
                        catch
                        {
                            try
                            {
                                // TryGetLocalAssemblyName returns null when the file is absent,
                                // which makes the following Load throw.
                                AssemblyName xLocalAssemblyName = TryGetLocalAssemblyName(sAlternateSearchFolder + @"\" + assemblyName.Name);
                                AppDomain.CurrentDomain.Load(xLocalAssemblyName);
                            }
                            catch
                            {
                                throw;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A reference that cannot be loaded is only reported, and the loop moves
                        // on to the next one.
                        System.Windows.MessageBox.Show(ex.ToString());
                    }
                }
                AssemblyName xExpAsmb = AssemblyName.GetAssemblyName(sPath);
                AppDomain.CurrentDomain.Load(xExpAsmb);
            }
            catch (Exception outta)
            {
                // Any failure of the main assembly is wrapped with its path and rethrown to the
                // caller.
                throw new Exception("Could not load assembly " + sPath, outta);
            }
        }
        /// <summary>
        /// Copies the first embedded resource whose name ends with sDllName into sAppDataPath,
        /// overwriting an existing file; returns false if no resource matches or writing fails.
        /// </summary>
        private static bool WriteDLL(string sDllName)
        {
            try
            {
                var xAssembly = Assembly.GetExecutingAssembly();
                var result = xAssembly.GetManifestResourceNames();
                var resources = xAssembly.GetManifestResourceNames()
                        .Where(s => s.EndsWith(sDllName));

                if (resources.Any())
                {
                    var resourceName = resources.First();
                    using (Stream stream = xAssembly.GetManifestResourceStream(resourceName))
                    {
                        if (stream == null) return false;
                        // The buffer is sized from the resource stream's full length, and the
                        // whole resource is read in one call.
                        var block = new byte[stream.Length];
                        try
                        {
                            stream.Read(block, 0, block.Length);
                            File.WriteAllBytes(sAppDataPath + sDllName, block);
                            return true;
                        }
                        catch (IOException)
                        {
                            return false;
                        }
                        catch
                        {
                            return false;
                        }
                    }
                }
                else return false;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Returns the raw bytes of the embedded resource matching an assembly display name,
        /// without loading it; null when nothing matches.
        /// </summary>
        private static byte[] GetAssembly(string sAssemblyName)
        {
            try
            {
                var xAssembly = Assembly.GetExecutingAssembly();
                AssemblyName xRequestedAssemblie = new AssemblyName(sAssemblyName);
                // Only the simple name is used, e.g. "SyriNex.WPF, Culture=neutral" becomes
                // "SyriNex.WPF.dll", so version and culture are ignored.
                string dllName = xRequestedAssemblie.Name + ".dll";
                var result = xAssembly.GetManifestResourceNames();
                var resources = xAssembly.GetManifestResourceNames()
                        .Where(s => s.EndsWith(dllName));

                if (resources.Any())
                {
                    var resourceName = resources.First();
                    using (Stream stream = xAssembly.GetManifestResourceStream(resourceName))
                    {
                        if (stream == null) return null;
                        var block = new byte[stream.Length];
                        try
                        {
                            stream.Read(block, 0, block.Length);
                            return block;
                        }
                        catch (IOException)
                        {
                            return null;
                        }
                        catch (BadImageFormatException)
                        {
                            return null;
                        }
                        catch
                        {
                            throw;
                        }
                    }
                }
                else return null;
            }
            catch (Exception ex)
            {
                // Unexpected errors are logged and then rethrown to the caller.
                File.AppendAllText(UpdaterProperties.m_sUpdaterPath + @"UpdaterLog.txt", ex.ToString());
                throw;
            }

        }
        /// <summary>
        /// Reads the assembly identity from a file's metadata without loading it; ".dll" is
        /// appended when missing, and null is returned if the file does not exist.
        /// </summary>
        private static AssemblyName TryGetLocalAssemblyName(string sPath)
        {
            try
            {
                if (!sPath.EndsWith(".dll"))
                {
                    sPath = sPath + ".dll";
                }
                if (File.Exists(sPath))
                {
                    return AssemblyName.GetAssemblyName(sPath);
                }
                else return null;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Called by the runtime when normal probing fails; it loads the matching embedded resource
        /// from bytes, and returning null tells the runtime the assembly was not found here.
        /// </summary>
        private static Assembly OnResolveAssembly(object sender, ResolveEventArgs e)
        {
            try
            {
                var xAssembly = Assembly.GetExecutingAssembly();
                // Parses the requested display name so only its simple name is used to pick the
                // resource.
                AssemblyName xRequestedAssemblie = new AssemblyName(e.Name);
                string dllName = xRequestedAssemblie.Name + ".dll";
                var resources = xAssembly.GetManifestResourceNames()
                        .Where(s => s.EndsWith(dllName));

                if (resources.Any())
                {
                    var resourceName = resources.First();
                    using (Stream stream = xAssembly.GetManifestResourceStream(resourceName))
                    {
                        if (stream == null) return null;
                        var block = new byte[stream.Length];
                        try
                        {
                            stream.Read(block, 0, block.Length);
                            return Assembly.Load(block);
                        }
                        catch (IOException)
                        {
                            return null;
                        }
                        catch (BadImageFormatException)
                        {
                            return null;
                        }
                    }
                }
                else return null;
            }
            catch (Exception ex)
            {
                File.AppendAllText(UpdaterProperties.m_sUpdaterPath + @"UpdaterLog.txt", ex.ToString());
                // Errors are logged and turned into null, so the runtime raises its usual load
                // failure instead of an exception escaping this handler.
                return null;
            }

        }
    }
}
