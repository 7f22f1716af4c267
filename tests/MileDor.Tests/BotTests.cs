/*
 * The bot's jobs, run in a plain net10.0 process on loopback: the IRC client against a TcpListener that
 * stands in for Twitch chat, chat commands through Bot, the chatters' table in SQLite, the REST client's
 * user lookup against an HttpListener that stands in for the Helix API, and the V1 config conversion.
 * A method that names a WPF type (MainPage, CryMessagebox,
 * MessageBox, brushes) fails to compile here when it is first called, so: chat lines enter Bot at
 * _CheckActiveCommands (its _ReadIRC and _CheckMessage name them), one pass of RestClient's request loop
 * is run by the test (its loop names MessageBox), and ConfigHandler, ConfigV2 and RestClient are made
 * without their constructors (RuntimeHelpers.GetUninitializedObject) and given the fields that are used.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using MileDor.Bot;
using MileDor.Bot.Command;
using MileDor.Bot.Twitch;
using MileDor.Bot.Utils;
using MileDor.Bot.Utils.Config;
using MileDor.Bot.Utils.Info;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MileDor.Tests
{
    /// <summary>
    /// Each test gets a new instance: the constructor gives the static Globals a fresh config and
    /// config handler, starts a loopback listener on a free port, makes the bot connect to it
    /// through ProfilChanged, and reads the bot's four login lines so that later reads begin at
    /// chat output. Tests then feed chat through _Say, read what the bot sent with _Chat, and prove
    /// silence with _AssertNothingSent. Because Globals is static state shared by every test, the
    /// tests run one at a time, and Dispose releases the bot's IRC client and closes the listener
    /// before the next test builds its own.
    /// </summary>
    public class BotTests : IDisposable
    {
        /// <summary>
        /// Flags for reaching the non-public instance members used below: Bot's
        /// _CheckActiveCommands, RestClient's fields and request passes, and ConfigHandler's
        /// CheckConfigV1.
        /// </summary>
        private const BindingFlags eHidden = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// One temporary folder for the whole run, ending in a separator so file names are appended
        /// directly; it serves as the bot's path and holds every log, database, profile and song
        /// folder the tests write.
        /// </summary>
        private static readonly string s_sDir = Directory.CreateTempSubdirectory("miledor-tests").FullName + Path.DirectorySeparatorChar;

        /// <summary>
        /// Port 0 lets the system pick a free port; the constructor reads the real one from
        /// LocalEndpoint when it builds the profile.
        /// </summary>
        private readonly TcpListener m_xChatServer = new TcpListener(IPAddress.Loopback, 0);
        private readonly TcpClient m_xChatConnection;
        private readonly StreamReader m_xChatIn;
        /// <summary>
        /// The first four lines the bot sends after connecting, kept for
        /// IrcClientLogsInJoinsAndReads.
        /// </summary>
        private readonly List<string> m_lsLogin = new List<string>();
        private readonly Bot.Bot m_xBot = new Bot.Bot();
        private readonly ConfigV2 m_xConfig = (ConfigV2)RuntimeHelpers.GetUninitializedObject(typeof(ConfigV2));

        /// <summary>
        /// Runs once before the first instance, so the bot path and log handler in Globals are set
        /// before any bot or config code runs.
        /// </summary>
        static BotTests()
        {
            Globals.m_sBotPath = s_sDir;
            Globals.m_xLogHandler = new LogHandler(s_sDir + "NetLog.txt", s_sDir + "TwitchAPILog.txt", s_sDir + "ErrorLog.txt");
        }

        public BotTests()
        {
            // Values the tests depend on: "badword" triggers the blacklist timeout, the
            // whitelisted "mod" may add commands, the quote feeds !quote, and the timeout text and
            // time give "/timeout viewer 5" and "/w viewer timeout for 5s".
            m_xConfig.m_lsBlacklist = new List<string> { "badword" };
            m_xConfig.m_lsWhiteList = new List<string> { "mod" };
            m_xConfig.m_lsQuote = new List<string> { "carpe diem" };
            m_xConfig.m_bQuote = true;
            m_xConfig.m_lxCommands = new ObservableCollection<Command>();
            m_xConfig.m_sTimeoutText = "/w {user} timeout for {secs}s";
            m_xConfig.m_iTimeoutTime = 5;
            // A new handler per test, holding only this test's config, so no config state carries
            // over between tests through Globals.
            Globals.m_xConfigHandler = (ConfigHandler)RuntimeHelpers.GetUninitializedObject(typeof(ConfigHandler));
            Globals.m_xConfigHandler.m_xConfig = m_xConfig;

            // the bot connects as it does when its profile changes
            m_xChatServer.Start();
            // The tests then reach the connected client through Globals.m_xIrcBot.
            m_xBot.ProfilChanged(new Profil { sIP = "127.0.0.1", iPort = ((IPEndPoint)m_xChatServer.LocalEndpoint).Port, sBotName = "dordabot", sOAuth = "oauth:token", sChannelName = "chan" });
            Task<TcpClient> tAccept = m_xChatServer.AcceptTcpClientAsync();
            // A bot that never connects fails the test after 5 s instead of blocking it.
            Assert.True(tAccept.Wait(5000));
            m_xChatConnection = tAccept.Result;
            // Makes every ReadLine on this connection throw after 5 s, so a line the bot never
            // sends fails the test rather than hanging it.
            m_xChatConnection.ReceiveTimeout = 5000;
            m_xChatIn = new StreamReader(m_xChatConnection.GetStream());
            // These are Pass, NICK, USER and JOIN; reading them here keeps them out of _Chat's
            // way.
            for (int i = 0; i < 4; i++)
                m_lsLogin.Add(m_xChatIn.ReadLine());
        }

        public void Dispose()
        {
            Globals.m_xIrcBot.Release();
            m_xChatConnection.Dispose();
            m_xChatServer.Stop();
        }

        /// <summary>A chat line of sUser as Bot hands it to its active commands.</summary>
        private void _Say(string sUser, string sMessage)
        {
            // Invoke takes an array of arguments; its single argument is itself the object[]
            // holding the user and the message, hence the double wrapping.
            typeof(Bot.Bot).GetMethod("_CheckActiveCommands", eHidden).Invoke(m_xBot, new object[] { new object[] { sUser, sMessage } });
        }

        /// <summary>The text of the next chat line the bot sent.</summary>
        private string _Chat()
        {
            string sLine = m_xChatIn.ReadLine();
            Assert.StartsWith(":dordabot!dordabot@dordabot.tmi.twitch.tv PRIVMSG #chan :", sLine);
            return sLine.Substring(sLine.IndexOf(" :") + 2);
        }

        /// <summary>Sends a marker line, so the next _Chat shows that nothing was sent before it.</summary>
        private void _AssertNothingSent()
        {
            // The bot sends on one connection in order, so if the marker is the next line read,
            // nothing was sent before it; any earlier line fails the equality check.
            Globals.m_xIrcBot.SendChatMessage("-mark-");
            Assert.Equal("-mark-", _Chat());
        }

        [Fact]
        public void IrcClientLogsInJoinsAndReads()
        {
            Assert.Equal(new[] { "Pass oauth:token", "NICK dordabot", "USER dordabot", "JOIN #chan" }, m_lsLogin);
            StreamWriter xOut = new StreamWriter(m_xChatConnection.GetStream()) { AutoFlush = true };
            xOut.WriteLine(":tmi.twitch.tv 001 dordabot :Welcome, GLHF!");
            // ReadMessage hands back the raw line exactly as the server wrote it.
            Assert.Equal(":tmi.twitch.tv 001 dordabot :Welcome, GLHF!", Globals.m_xIrcBot.ReadMessage());
            Assert.Equal("chan", Globals.m_xIrcBot.GetChannel());
        }

        [Fact]
        public void TryConnectionLogsOutAfterThePong()
        {
            TcpListener xServer = new TcpListener(IPAddress.Loopback, 0);
            xServer.Start();
            // Run on a task because TryConnection waits for the server's reply while the test
            // plays the server.
            Task<bool> tTry = Task.Run(() => IrcClient.TryConnection(new Profil { sIP = "127.0.0.1", iPort = ((IPEndPoint)xServer.LocalEndpoint).Port, sBotName = "dordabot", sOAuth = "oauth:token" }));
            using TcpClient xTest = xServer.AcceptTcpClient();
            xTest.ReceiveTimeout = 5000;
            StreamReader xIn = new StreamReader(xTest.GetStream());
            for (int i = 0; i < 4; i++)
                xIn.ReadLine();
            new StreamWriter(xTest.GetStream()) { AutoFlush = true }.WriteLine(":tmi.twitch.tv PONG tmi.twitch.tv :tmi.twitch.tv");
            Assert.True(tTry.Wait(5000) && tTry.Result);
            // Null means the client closed the connection after the PONG without sending anything
            // more.
            Assert.Null(xIn.ReadLine());
            xServer.Stop();
        }

        [Fact]
        public void LogLoopWritesAgainAfterAFailedWrite()
        {
            Globals.m_xExceptionManager = new ExceptionManager();
            string sErrorLog = s_sDir + Guid.NewGuid() + ".txt";
            // A folder at the log file's path makes the first write fail.
            Directory.CreateDirectory(sErrorLog);
            LogHandler xLog = new LogHandler(s_sDir + Guid.NewGuid() + ".net", s_sDir + Guid.NewGuid() + ".api", sErrorLog);
            xLog.LogError("first");
            // Gives the log loop time to try and fail the first write before the path is freed.
            Thread.Sleep(1000);
            Directory.Delete(sErrorLog);
            xLog.LogError("second");
            // Polled for up to 12 s, because the retry happens on the log's own loop and not in
            // LogError.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(sErrorLog) && File.ReadAllText(sErrorLog).Contains("second"), 12000));
            // Stops the log loop so it does not outlive the test.
            xLog.IsRunning = false;
        }

        [Fact]
        public void MsnPostsASetLinkOnce()
        {
            // A songs folder whose set folder and .osu file carry BeatmapSetID 123, from which the
            // posted link is built.
            string sSongs = s_sDir + Guid.NewGuid() + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(sSongs + "123 Artist - Title");
            File.WriteAllLines(sSongs + "123 Artist - Title" + Path.DirectorySeparatorChar + "Artist - Title (Mapper) [Hard].osu", new[] { "[Metadata]", "Version:Hard", "BeatmapSetID:123", "[TimingPoints]" });
            m_xConfig.m_sOsuSongsFolderPath = sSongs;
            m_xConfig.m_bNpAutoPost = true;
            // Cleared so the song set below counts as new.
            Globals.m_sMsnSong = "";
            Globals.m_sMsnDiff = "";
            Osu.OsuMSN xMsn = new Osu.OsuMSN();
            xMsn.MSNLog += (sInfo, bPlaying) => { };
            xMsn.SetNewMsnString(new Dictionary<string, string> { { "artist", "Artist" }, { "title", "Title" }, { "diff", "Hard" } });
            Assert.Equal("Artist - Title [Hard] Link: https://osu.ppy.sh/s/123", _Chat());
            // Once the Globals record the difficulty, the marker check shows that the song was
            // posted only once.
            Assert.True(SpinWait.SpinUntil(() => Globals.m_sMsnDiff == "Hard", 5000));
            _AssertNothingSent();
        }

        [Fact]
        public void ChatLineReachesACommandsReply()
        {
            m_xBot.RegisterCommand(new CheckForBlacklistCommand());
            m_xBot.RegisterCommand(new AddCommandCommand(m_xBot));
            // "viewer" is not whitelisted, so !nope is never added, as the last two steps show.
            _Say("viewer", "!addcommand !nope Respond no");
            // Reset after the refused add, so only the whitelisted add is checked for exceptions.
            Globals.m_xExceptionManager = new ExceptionManager();
            // The whitelist holds "mod", so this test expects the check to ignore case.
            _Say("Mod", "!addcommand !hi Respond hello there friend");
            Assert.False(Globals.m_xExceptionManager.HasException());
            _Say("viewer", "!hi");
            Assert.Equal("hello there friend", _Chat());
            _Say("viewer", "!nope");
            _AssertNothingSent();
        }

        [Fact]
        public void BlacklistWhisperAndRuntimeCooldownWork()
        {
            m_xBot.RegisterCommand(new CheckForBlacklistCommand());
            QuoteCommand xQuote = new QuoteCommand();
            m_xBot.RegisterCommand(xQuote);
            m_xBot.RegisterCommand(new HelpCommand());
            _Say("viewer", "what a badword");
            // The timeout uses m_iTimeoutTime; the whisper fills {user} and {secs} in
            // m_sTimeoutText.
            Assert.Equal("/timeout viewer 5", _Chat());
            Assert.Equal("/w viewer timeout for 5s", _Chat());

            new Command(EFeatureType.Whisper, "!secret", "psst {user}").Respond("viewer");
            Assert.Equal("/w viewer psst viewer", _Chat());
            m_xBot.RegisterCommand(new WhisperCommand("!psst", "just for you"));
            // Asked by "Viewer", answered to "viewer": the test expects the whispered name in
            // lower case.
            _Say("Viewer", "!psst");
            Assert.Equal("/w viewer just for you", _Chat());

            // !quote gets a 1 s cooldown and !help 60 s, so the second !help is ignored while
            // !quote comes back within the 5 s wait below.
            m_xBot.UpdateCommandCooldown("!quote", 1);
            m_xBot.UpdateCommandCooldown("!help", 60);
            _Say("viewer", "!help");
            Assert.Equal("@viewer these are the available commands: !np, !help, !quote, !botlink, !botinfo", _Chat());
            _Say("viewer", "!help");
            _AssertNothingSent();
            _Say("viewer", "!quote");
            Assert.Equal("Quote: carpe diem", _Chat());
            _Say("viewer", "!quote");
            _AssertNothingSent();
            Assert.True(SpinWait.SpinUntil(() => xQuote.bEnabled, 5000));
            _Say("viewer", "!quote");
            Assert.Equal("Quote: carpe diem", _Chat());
            // With quotes switched off, !quote stays silent even once its cooldown has passed.
            m_xConfig.m_bQuote = false;
            Assert.True(SpinWait.SpinUntil(() => xQuote.bEnabled, 5000));
            _Say("viewer", "!quote");
            _AssertNothingSent();
        }

        [Fact]
        public void LoadedTimerCommandPostsEverySecondsInterval()
        {
            using Command xTimer = JsonConvert.DeserializeObject<Command>("{\"Type\":\"Timer\",\"Name\":\"!ad\",\"Description\":\"follow the stream\",\"Interval\":1}");
            // With an interval of 1, nothing may be posted within 400 ms; the ad must arrive
            // later, showing that the interval counts seconds.
            Thread.Sleep(400);
            _AssertNothingSent();
            Assert.Equal("follow the stream", _Chat());
        }

        [Fact]
        public void ChattersTableIsCreatedAndFilled()
        {
            using DatabaseHandler xDB = new DatabaseHandler(s_sDir + Guid.NewGuid() + ".sqlite", true);
            Assert.True(xDB.IsPrepaired);
            xDB.CreateTable("chan");
            string sCount = "select count(name) as count from chan where name='bob'";
            Assert.Equal(0, xDB.GetCount(sCount));
            // The returned object is disposed at once, as only the insert's effect is needed.
            xDB.ExecuteCommandQuery("insert into chan (name, twitchid, updated) values ('bob', 42, '1/2/2025')").Dispose();
            Assert.Equal(1, xDB.GetCount(sCount));
            // ReadReader returns the named columns of each row in one flat list: name, then
            // twitchid.
            Assert.Equal(new List<string> { "bob", "42" }, xDB.ReadReader(xDB.SelectInSelectedTable("select * from chan"), new[] { "name", "twitchid" }));
        }

        [Fact]
        public void RestClientLooksUpUsersAndReportsRefusals()
        {
            // a loopback stand-in for the Helix users endpoint
            TcpListener xFree = new TcpListener(IPAddress.Loopback, 0);
            xFree.Start();
            string sBase = "http://127.0.0.1:" + ((IPEndPoint)xFree.LocalEndpoint).Port + "/";
            xFree.Stop();
            using HttpListener xHelix = new HttpListener();
            xHelix.Prefixes.Add(sBase);
            xHelix.Start();
            List<string> lsAsked = new List<string>();
            Task.Run(() =>
            {
                while (xHelix.IsListening)
                {
                    HttpListenerContext xContext = xHelix.GetContext();
                    // Users are asked by "login", channels by "query"; each request is recorded
                    // with its path, sorted names, Client-ID and Authorization.
                    string[] asLogins = xContext.Request.QueryString.GetValues("login") ?? xContext.Request.QueryString.GetValues("query");
                    lock (lsAsked) lsAsked.Add(xContext.Request.Url.AbsolutePath + " " + string.Join(",", asLogins.Order()) + " " + xContext.Request.Headers["Client-ID"] + " " + xContext.Request.Headers["Authorization"]);
                    // "bob" gets user data with 200, "chan" channel data with 200, "broken" a
                    // non-JSON 502 page, and anything else an error body with 401.
                    string sBody = asLogins.Contains("bob")
                        ? "{\"data\":[{\"id\":\"42\",\"login\":\"bob\",\"display_name\":\"Bob\",\"type\":\"\",\"broadcaster_type\":\"\",\"profile_image_url\":\"https://images.example/bob.png\",\"view_count\":7}]}"
                        : asLogins.Contains("chan") ? "{\"data\":[{\"broadcaster_login\":\"chan\",\"display_name\":\"Chan\"}]}"
                        : asLogins.Contains("broken") ? "<html>502 Bad Gateway</html>"
                        : "{\"error\":\"Unauthorized\",\"status\":401,\"message\":\"Invalid OAuth token\"}";
                    xContext.Response.StatusCode = asLogins.Contains("broken") ? 502 : sBody.StartsWith("{\"data") ? 200 : 401;
                    byte[] abBody = Encoding.UTF8.GetBytes(sBody);
                    xContext.Response.OutputStream.Write(abBody);
                    xContext.Response.Close();
                }
            });

            Globals.m_sOAuth = "token";
            RestClient xRest = (RestClient)RuntimeHelpers.GetUninitializedObject(typeof(RestClient));
            List<TwitchAPIRequest> lxQueue = new List<TwitchAPIRequest>();
            typeof(RestClient).GetField("m_lxRequests", eHidden).SetValue(xRest, lxQueue);
            typeof(RestClient).GetField("m_JsonSettings", eHidden).SetValue(xRest, new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Ignore, NullValueHandling = NullValueHandling.Ignore });
            typeof(RestClient).GetField("sAppID", eHidden).SetValue(xRest, "app");
            xRest.Log = (sName, sDescription, eLogStatus) => { };
            xRest.RequestBase = sBase;

            // one pass of the request loop, which the constructor runs every 2 s on its own thread; its catch counts a failed pass
            (HttpStatusCode, dynamic)[] _Lookup(Func<string, (HttpStatusCode, dynamic)> fRequest, params string[] asUsers)
            {
                // Each lookup runs on its own task, because it waits until a pass answers its
                // queued request.
                Task<(HttpStatusCode, dynamic)>[] atLookups = asUsers.Select(sUser => Task.Run(() => fRequest(sUser))).ToArray();
                // Waiting until every request is queued lets one pass answer them together.
                Assert.True(SpinWait.SpinUntil(() => { lock (lxQueue) return lxQueue.Count == asUsers.Length; }, 5000));
                // Invoke wraps a pass's exception in TargetInvocationException.
                try { foreach (string sPass in new[] { "_RequestUsers", "_RequestChannel", "_RequestStream" }) typeof(RestClient).GetMethod(sPass, eHidden).Invoke(xRest, null); }
                catch (TargetInvocationException) { }
                Assert.True(Task.WaitAll(atLookups, 10000));
                return atLookups.Select(t => t.Result).ToArray();
            }

            var axFound = _Lookup(xRest.RequestUserData, "Bob", "nobody");
            Assert.Equal(HttpStatusCode.OK, axFound[0].Item1);
            TwitchUser xBob = (TwitchUser)(object)axFound[0].Item2;
            Assert.Equal((42, "bob", "Bob"), (xBob.ID, xBob.sLoginName, xBob.sDisplayName));
            Assert.Equal(HttpStatusCode.OK, axFound[1].Item1);
            Assert.Null((object)axFound[1].Item2);
            // One request holds both names, lower-cased, with the app ID and the bearer token;
            // "nobody" gets OK with no user.
            Assert.Equal("/helix/users bob,nobody app Bearer token", lsAsked.Single());

            var axRefused = _Lookup(xRest.RequestUserData, "denied");
            Assert.Equal(HttpStatusCode.Unauthorized, axRefused[0].Item1);
            TwitchError xError = (TwitchError)(object)axRefused[0].Item2;
            Assert.Equal("Invalid OAuth token", xError.sErrorMessage);

            // The 502 page is not JSON, so only a non-OK status is asserted.
            Assert.NotEqual(HttpStatusCode.OK, _Lookup(xRest.RequestUserData, "broken")[0].Item1);
            Assert.Equal("chan", ((TwitchChannel)(object)_Lookup(xRest.RequestChannelData, "chan")[0].Item2).sName);
        }

        [Fact]
        public void ProfileIsReadBackAsTheWizardWritesIt()
        {
            // Each profile line starts with ';'; five lines give the host, port, bot name, token
            // and channel, and a one-line file gives only the channel, with the host
            // irc.twitch.tv.
            File.WriteAllLines(s_sDir + "own.prf", new[] { ";127.0.0.1", ";6667", ";bot", ";oauth:x", ";chan" });
            Profil xProfil = Bot.Utils.FirstStart.ProfilReader.Read(s_sDir + "own.prf");
            Assert.Equal(("127.0.0.1", 6667, "bot", "oauth:x", "chan"), (xProfil.sIP, xProfil.iPort, xProfil.sBotName, xProfil.sOAuth, xProfil.sChannelName));
            File.WriteAllLines(s_sDir + "prebuilt.prf", new[] { ";chan" });
            xProfil = Bot.Utils.FirstStart.ProfilReader.Read(s_sDir + "prebuilt.prf");
            Assert.Equal(("irc.twitch.tv", "chan"), (xProfil.sIP, xProfil.sChannelName));
        }

        [Fact]
        public void V1ConfigIsConvertedToV2()
        {
            // V1 layout: a section name, "{", entries starting with "!", then "}". "!broken" has
            // no ';' and is left out; "[/Timer\][60]" makes !ad a timer with interval 60.
            string[] asV1 =
            {
                "commands", "{", "!broken", "!!hi;hello there", "![/Timer\\][60]!ad;follow the stream", "}",
                "WhiteList", "{", "!Mod", "}",
                "cco", "{", "!np:Checked", "!timeoutTime:7", "!linkPermissionCustomText:no links, {user}", "!showHPCheckBox:Unchecked", "!showCSCheckBox:Unchecked", "!showODCheckBox:Unchecked", "!showARCheckBox:Unchecked", "}",
                "clset", "{", "!playingTextColor|10.20.30.255", "}",
            };
            Globals.m_xExceptionManager = new ExceptionManager();
            ConfigV1 xV1 = (ConfigV1)typeof(ConfigHandler).GetMethod("CheckConfigV1", eHidden).Invoke(Globals.m_xConfigHandler, new object[] { asV1 });
            // The empty V2 that ConvertConfig fills through ref.
            ConfigV2 xV2 = (ConfigV2)RuntimeHelpers.GetUninitializedObject(typeof(ConfigV2));
            Assert.True(xV1.ConvertConfig(xV1, ref xV2));
            Assert.True(xV2.m_bNp);
            Assert.Equal(7, xV2.m_iTimeoutTime);
            Assert.Equal("no links, {user}", xV2.m_sNotPermittedText);
            Assert.Equal(new[] { "mod" }, xV2.m_lsWhiteList);
            Assert.False(xV2.m_bShowHP || xV2.m_bShowCS || xV2.m_bShowOD || xV2.m_bShowAR);
            Assert.Equal(new[] { "!hi/Respond/hello there/0", "!ad/Timer/follow the stream/60" }, xV2.m_lxCommands.Select(x => x.sName + "/" + x.eFeature + "/" + x.sDescription + "/" + x.iTimerInterval));
            Assert.Equal(System.Drawing.Color.FromArgb(255, 10, 20, 30), Globals.m_xConfigHandler.GetAddonConfig().m_xPlayingTextColor);
        }
    }
}
