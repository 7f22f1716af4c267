/*
 * Stand-in for the maker's update servers, which cannot be had. It serves on 127.0.0.1, from a
 * release folder given on the command line, what the clients expect of them:
 * - the update server of the updater (005 MainWindow.DoServerUpdate), TCP 61321, protocol V2;
 * - the changelog server of the bot (001 Pages/Info), TCP 61325, same protocol (both ports answer
 *   both kinds of request);
 * - the HTTP files of the bot's own update check (001 Loader.CheckForUpdates).
 * Release folder: <BRANCH>/ holds a branch's files as they lie in the bot's folder (STABLE/, BETA/,
 * ...), <BRANCH>.changelog.txt its changelog, and HTTP serves the folder by URL path, so
 * updater/version.cfg and updater/backgroundUpdater.zip are the bot's update check files.
 * Usage: UpdateServer <release folder> [UPDATE_PORT=61321] [CHANGELOG_PORT=61325]
 *        [HTTP=http://127.0.0.1:61322/] [RESERVED=compressed|start file]
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using SyriNex.Network.Protocols;

namespace UpdateServer
{
    internal static class Program
    {
        private const string m_sSep = "%$%";
        private static string m_sRelease;
        private static string m_sReserved;

        private static void Main(string[] asArgs)
        {
            if (asArgs.Length == 0 || !Directory.Exists(asArgs[0]))
            {
                Console.WriteLine("Usage: UpdateServer <release folder> [UPDATE_PORT=61321] [CHANGELOG_PORT=61325] [HTTP=http://127.0.0.1:61322/] [RESERVED=compressed|start file]");
                return;
            }
            m_sRelease = Path.GetFullPath(asArgs[0]);
            Dictionary<string, string> xArgs = asArgs.Skip(1).Select(s => s.Split('=', 2)).Where(a => a.Length == 2).ToDictionary(a => a[0], a => a[1]);
            m_sReserved = xArgs.GetValueOrDefault("RESERVED", "");

            Task.Run(() => Accept(int.Parse(xArgs.GetValueOrDefault("UPDATE_PORT", "61321"))));
            Task.Run(() => Accept(int.Parse(xArgs.GetValueOrDefault("CHANGELOG_PORT", "61325"))));
            ServeHttp(xArgs.GetValueOrDefault("HTTP", "http://127.0.0.1:61322/"));
        }

        private static void Accept(int iPort)
        {
            try
            {
                TcpListener xListener = new TcpListener(IPAddress.Loopback, iPort);
                xListener.Start();
                Console.WriteLine("Listening on 127.0.0.1:" + iPort);
                while (true)
                {
                    TcpClient xTcp = xListener.AcceptTcpClient();
                    Task.Run(() => Serve(xTcp));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Port " + iPort + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Answers one client's requests; the files of its branch that it lacks or holds with
        /// another MD5 are kept from its "user data" until it asks for them.
        /// </summary>
        private static void Serve(TcpClient xTcp)
        {
            try
            {
                NetProtocolBaseV2 xConnection = new NetProtocolBaseV2((IPEndPoint)xTcp.Client.RemoteEndPoint);
                List<string> lsFiles = new List<string>();
                string sBranchFolder = "";

                xConnection.UnexpectedException += ex => Console.WriteLine(ex.Message);
                xConnection.ReceivedData += (xIP, sHeader, xData, sReserved, sType) =>
                {
                    Console.WriteLine(xIP + ": " + sHeader);
                    string[] asParts = sHeader.Split(m_sSep);
                    if (sHeader == "update")
                    {
                        xConnection.Send("update" + m_sSep + "need" + m_sSep + "client data", "Send your client data");
                    }
                    else if (sHeader == "update" + m_sSep + "user data")
                    {
                        JObject xUser = JObject.Parse((string)xData);
                        sBranchFolder = Path.Combine(m_sRelease, (string)xUser["Branch"]);
                        if (!Directory.Exists(sBranchFolder))
                        {
                            xConnection.Send("update" + m_sSep + "branch", "offline");
                            return;
                        }
                        Dictionary<string, string> xClientHashes = xUser["Files"].ToDictionary(
                            f => ((string)f["Rel_File_path"]).Replace('\\', '/'), f => (string)f["Hash"]);
                        lsFiles = Directory.GetFiles(sBranchFolder, "*", SearchOption.AllDirectories)
                            .Where(s => xClientHashes.GetValueOrDefault(Path.GetRelativePath(sBranchFolder, s).Replace('\\', '/')) != Hash(s))
                            .ToList();
                        xConnection.Send("update" + m_sSep + "branch", "online", m_sReserved);
                    }
                    else if (sHeader == "update" + m_sSep + "transfer")
                    {
                        xConnection.Send("update" + m_sSep + "transfer" + m_sSep + "filescount", (long)lsFiles.Count);
                    }
                    else if (sHeader == "file$connection$in" && lsFiles.Count > 0)
                    {
                        xConnection.SendFilesListener(lsFiles.ToArray(), lsFiles.Select(s => Path.GetRelativePath(sBranchFolder, s)).ToArray());
                    }
                    else if (asParts[0] == "chglog" && asParts.Length == 2 && File.Exists(Path.Combine(m_sRelease, asParts[1] + ".changelog.txt")))
                    {
                        xConnection.Send("chglog", string.Join("\r\n", File.ReadAllLines(Path.Combine(m_sRelease, asParts[1] + ".changelog.txt"))));
                    }
                };
                xConnection.Listen(xTcp);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private static string Hash(string sFile)
        {
            using FileStream xStream = File.OpenRead(sFile);
            return Convert.ToBase64String(MD5.HashData(xStream));
        }

        /// <summary>
        /// Serves the files of the release folder by URL path, e.g. /updater/version.cfg.
        /// </summary>
        private static void ServeHttp(string sPrefix)
        {
            HttpListener xHttp = new HttpListener();
            xHttp.Prefixes.Add(sPrefix);
            xHttp.Start();
            Console.WriteLine("Serving " + m_sRelease + " at " + sPrefix);
            while (true)
            {
                HttpListenerContext xContext = xHttp.GetContext();
                try
                {
                    string sFile = Path.Combine(m_sRelease, Uri.UnescapeDataString(xContext.Request.Url.AbsolutePath).TrimStart('/'));
                    Console.WriteLine("HTTP " + xContext.Request.Url.AbsolutePath);
                    if (File.Exists(sFile))
                    {
                        using FileStream xFile = File.OpenRead(sFile);
                        xContext.Response.ContentLength64 = xFile.Length;
                        xFile.CopyTo(xContext.Response.OutputStream);
                    }
                    else
                    {
                        xContext.Response.StatusCode = 404;
                    }
                    xContext.Response.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }
    }
}
