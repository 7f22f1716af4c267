/*
 * The network jobs on loopback: Server peers, the V1 and V2 message protocols and their file
 * transfers, driven the way the updater and the bot drive NetProtocolBaseV2. Every wait is bounded.
 */
using System.Collections.Concurrent;
using System.Dynamic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using SyriNex.Network;
using SyriNex.Network.Protocols;
using Xunit;

namespace SyriNex.Network.Tests
{
	public class NetworkTests
	{
		/// <summary>
		/// A fixed 32-byte key set on both ends of every pair, whether or not Encrypt is on.
		/// </summary>
		static readonly byte[] m_acKey = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();

		/// <summary>
		/// Binds port 0 so the system picks a free port, reads it and releases it; the port is only
		/// known to be free at that moment.
		/// </summary>
		static int FreePort()
		{
			TcpListener xListener = new TcpListener(IPAddress.Loopback, 0);
			xListener.Start();
			int iPort = ((IPEndPoint)xListener.LocalEndpoint).Port;
			xListener.Stop();
			return iPort;
		}

		/// <summary>
		/// Polls every 20 ms, at most iMilliseconds / 20 times (750 for 15000), then checks once
		/// more so a condition met during the last sleep still passes.
		/// </summary>
		static void WaitUntil(Func<bool> bDone, int iMilliseconds = 15000)
		{
			for (int i = 0; i < iMilliseconds / 20 && !bDone(); i++)
				Thread.Sleep(20);
			Assert.True(bDone(), "timed out");
		}

		static string TempDir() => Path.Combine(Path.GetTempPath(), "synet-" + Guid.NewGuid().ToString("N"));

		/// <summary>
		/// Seeded with the length, so equal lengths always give equal bytes and a failing run
		/// repeats.
		/// </summary>
		static byte[] RandomBytes(int iLength)
		{
			byte[] acData = new byte[iLength];
			new Random(iLength).NextBytes(acData);
			return acData;
		}

		/// <summary>Listens on a free loopback port and connects a client to it, both on V1 or both on V2.</summary>
		static (T Server, T Client) Pair<T>(Func<IPEndPoint, T> xCreate, Action<T> xListen, Action<T> xConnect, Func<T, bool> bConnected, Action<T, T> xSetUp)
		{
			IPEndPoint xEndPoint = new IPEndPoint(IPAddress.Loopback, FreePort());
			T xServer = xCreate(xEndPoint), xClient = xCreate(xEndPoint);
			// Handlers and encryption settings go on both ends before listening, so no early
			// message is missed.
			xSetUp(xServer, xClient);
			// Listen runs on its own task while the client connects on this thread.
			Task xListening = Task.Run(() => xListen(xServer));
			// Up to 50 connect attempts 100 ms apart, as the listener may not be up yet.
			for (int i = 0; i < 50 && !bConnected(xClient); i++)
			{
				xConnect(xClient);
				if (!bConnected(xClient)) Thread.Sleep(100);
			}
			// The listen task must have returned and both ends must report Connected.
			Assert.True(xListening.Wait(10000) && bConnected(xServer) && bConnected(xClient), "no connection");
			return (xServer, xClient);
		}

		[Fact(Timeout = 30000)]
		public async Task ServerPeersExchangeRequestsAndResponses()
		{
			// Both peers get the same two ports; the test expects xB to listen and xA to connect.
			int iPort1 = FreePort(), iPort2 = FreePort();
			using Server xB = new Server(IPAddress.Loopback, iPort1, iPort2);
			using Server xA = new Server(IPAddress.Loopback, iPort1, iPort2);
			foreach (Server xPeer in new[] { xA, xB })
				xPeer.ReceivedRequest += (_, xRequest) => { xRequest.Response = xRequest.RequestHeader.ToUpper(); xRequest.ResponseType = typeof(string); };

			Task xListening = xB.Listen();
			// A pair from another loopback address is refused, and the listener waits on.
			using TcpClient xStranger1 = new TcpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0));
			using TcpClient xStranger2 = new TcpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0));
			for (int i = 0; i < 50 && !xStranger1.Connected; i++)
			{
				try { xStranger1.Connect(IPAddress.Loopback, iPort1); } catch (SocketException) { Thread.Sleep(100); }
			}
			xStranger2.Connect(IPAddress.Loopback, iPort2);
			Thread.Sleep(300);
			// After 300 ms xB must still not count the strangers as its peer.
			Assert.False(xB.IsConnected);

			await xA.Connect();
			await xListening.WaitAsync(TimeSpan.FromSeconds(10));
			Assert.True(xA.IsConnected && xB.IsConnected);
			xA.Start();
			xB.Start();

			// Two requests from xA and one from xB run at once; each answer is the upper-cased
			// header, in the order asked.
			Request[] axAnswers = await Task.WhenAll(xA.Request("one"), xA.Request("two"), xB.Request("three"));
			Assert.Equal(new object[] { "ONE", "TWO", "THREE" }, axAnswers.Select(x => x.Response));

			// Neither peer keeps an answered request or an answer it has sent.
			FieldInfo xList = typeof(Server).GetField("lxRequests", BindingFlags.NonPublic | BindingFlags.Instance);
			// lxRequests is private, so it is read by reflection and must empty on both peers
			// within 3 s.
			WaitUntil(() => ((List<Request>)xList.GetValue(xA)).Count == 0 && ((List<Request>)xList.GetValue(xB)).Count == 0, 3000);
		}

		[Fact(Timeout = 10000)]
		public async Task ServerStopDropsEveryQueuedRequest()
		{
			// Only the first port is reached, by a bare TcpClient; the second is never connected.
			int iPort1 = FreePort();
			using Server xServer = new Server(IPAddress.Loopback, iPort1, FreePort());
			// Stop also ends a listen where only the first port was reached.
			Task xListening = xServer.Listen();
			using TcpClient xHalf = new TcpClient();
			for (int i = 0; i < 50 && !xHalf.Connected; i++)
			{
				try { xHalf.Connect(IPAddress.Loopback, iPort1); } catch (SocketException) { Thread.Sleep(100); }
			}
			Thread.Sleep(200);
			// Queued while no peer is connected.
			Task<Request> xPending = xServer.Request("never sent");
			// Stop must end the half-done listen within 5 s, complete the pending request with a
			// null Response and leave lxRequests empty.
			xServer.Stop();
			await xListening.WaitAsync(TimeSpan.FromSeconds(5));
			Assert.Null((await xPending).Response);
			Assert.Empty((List<Request>)typeof(Server).GetField("lxRequests", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(xServer));
		}

		[Theory(Timeout = 30000)]
		[InlineData(false)]
		[InlineData(true)]
		public async Task V1MessagesArrive(bool bEncrypt)
		{
			// The server keeps the name, data and type of each message; the client only records
			// names.
			ConcurrentQueue<(string Name, object Data, Type Type)> lxReceived = new();
			int iDisconnected = 0;
			(NetProtocolBaseV1 xServer, NetProtocolBaseV1 xClient) = Pair(
				x => new NetProtocolBaseV1(x, ENetProtocol.V1_0, ""), x => x.Listen(15, 90), x => x.Connect(null, 1500, 90), x => x.Connected,
				(xS, xC) =>
				{
					foreach (NetProtocolBaseV1 xBase in new[] { xS, xC }) { xBase.Encrypt = bEncrypt; xBase.EncryptionKey = m_acKey; }
					xS.ReceivedData += (_, sName, xData, _, xType) => lxReceived.Enqueue((sName, xData, xType));
					xC.ReceivedData += (_, sName, _, _, _) => lxReceived.Enqueue((sName, null, null));
					xS.Disconnected += _ => Interlocked.Increment(ref iDisconnected);
				});

			xClient.Send("ping", "PING");
			xClient.Send("empty", "");
			xClient.Send("text", "Grüße");
			xClient.Send("amount", 42L);
			xClient.Send("list", new List<int> { 1, 2 }, typeof(List<int>));
			// Only three of the five sends are expected to reach ReceivedData, as ping and the
			// empty text are not raised; the extra 200 ms lets any further event show up before
			// the check.
			WaitUntil(() => lxReceived.Count >= 3);
			Thread.Sleep(200);

			Assert.Equal(new[] { "text", "amount", "list" }, lxReceived.Select(x => x.Name));
			(string Name, object Data, Type Type)[] axItems = lxReceived.ToArray();
			Assert.Equal("Grüße", axItems[0].Data);
			Assert.Equal(42L, axItems[1].Data);
			Assert.Equal(typeof(List<int>), axItems[2].Type);
			// The list is compared through JToken, so the check holds whatever JSON form the data
			// takes.
			Assert.Equal(new[] { 1, 2 }, Newtonsoft.Json.Linq.JToken.FromObject(axItems[2].Data).ToObject<int[]>());

			xServer.Stop();
			// Stopping the server raises Disconnected on it once; the 300 ms wait catches a second
			// raise.
			WaitUntil(() => iDisconnected > 0, 5000);
			Thread.Sleep(300);
			Assert.Equal(1, iDisconnected);
			xClient.Dispose();
			xServer.Dispose();
		}

		[Theory(Timeout = 60000)]
		[InlineData(false)]
		[InlineData(true)]
		public async Task V1FilesTravelBothWays(bool bEncrypt)
		{
			// sServerDir and sSource are made here; sClientDir is not, so the receiving side must
			// create it.
			string sServerDir = TempDir(), sClientDir = TempDir(), sSource = TempDir();
			Directory.CreateDirectory(sSource);
			Directory.CreateDirectory(sServerDir);
			Dictionary<string, byte[]> xFiles = new()
			{
				["one.bin"] = RandomBytes(1_500_000), ["two.txt"] = RandomBytes(3000), ["three.bin"] = RandomBytes(1_200_000),
				["four.bin"] = RandomBytes(1_100_000), ["five.txt"] = RandomBytes(10)
			};
			foreach ((string sName, byte[] acData) in xFiles)
				File.WriteAllBytes(Path.Combine(sSource, sName), acData);
			int iFinished = 0;
			(NetProtocolBaseV1 xServer, NetProtocolBaseV1 xClient) = Pair(
				x => new NetProtocolBaseV1(x, ENetProtocol.V1_0, ""), x => x.Listen(15, 90), x => x.Connect(null, 1500, 90), x => x.Connected,
				(xS, xC) =>
				{
					foreach (NetProtocolBaseV1 xBase in new[] { xS, xC })
					{
						xBase.Encrypt = bEncrypt;
						xBase.EncryptionKey = m_acKey;
						// Each end counts a finished transfer, so one file counts twice: three
						// files make 6 and the two sent later make 8.
						xBase.FinishedFileTransmission += x => { if (x != null) Interlocked.Increment(ref iFinished); };
					}
					xS.ReceivedData += (xFrom, sName, xData, sReserved, _) =>
					{
						// The client's listener offers its port as a long in the data; the
						// reserved text ends with the tag it was given, push or pull, which picks
						// receiving into sServerDir or sending three.bin.
						if (sName == "file$connection$out" && sReserved.EndsWith("||push"))
							xS.ReceiveFileConnector(new IPEndPoint(xFrom.Address, (int)(long)xData), sServerDir, "", "");
						else if (sName == "file$connection$out" && sReserved.EndsWith("||pull"))
							xS.SendFileConnector(new IPEndPoint(xFrom.Address, (int)(long)xData), Path.Combine(sSource, "three.bin"), "three.bin", "");
						else if (sName == "files")
							xS.SendFiles(null, new[] { ("sub/four.bin", xFiles["four.bin"]), ("five.txt", xFiles["five.txt"]) });
					};
				});

			// Pushed on new connections, pulled on a new connection, then sent on the current one.
			xClient.SendFileListener(Path.Combine(sSource, "one.bin"), "one.bin", "push");
			xClient.SendFileListener(Path.Combine(sSource, "two.txt"), "two.txt", "push");
			xClient.ReceiveFileListener(sClientDir, "three.bin", "pull");
			WaitUntil(() => iFinished == 6, 20000);
			// The request and the direct read of its reply run inside one lock on the client's
			// TcpClient, using a separate NetProtocolV1_0 with the same encryption settings.
			lock (xClient.Client)
			{
				xClient.Send("files", "please");
				new NetProtocolV1_0(ENetProtocol.V1_0) { Encrypt = bEncrypt, EncryptionKey = m_acKey }.ReceiveFiles(xClient.Client, sClientDir);
			}
			WaitUntil(() => iFinished == 8, 20000);

			foreach ((string sName, byte[] acData) in xFiles)
				Assert.Equal(acData, File.ReadAllBytes(Path.Combine(sName is "one.bin" or "two.txt" ? sServerDir : sClientDir, sName)));
			xClient.Dispose();
			xServer.Dispose();
			foreach (string sDir in new[] { sServerDir, sClientDir, sSource })
				Directory.Delete(sDir, true);
		}

		[Theory(Timeout = 30000)]
		[InlineData(false)]
		[InlineData(true)]
		public async Task V2MessagesArriveAsTheBotAsks(bool bEncrypt)
		{
			ConcurrentQueue<(string Name, object Data, string Type)> lxServerGot = new(), lxClientGot = new();
			int iDisconnected = 0;
			(NetProtocolBaseV2 xServer, NetProtocolBaseV2 xClient) = Pair(
				x => new NetProtocolBaseV2(x, ENetProtocol.DORDATOR, ""), x => x.Listen(15, 90), x => x.Connect(null, 5000, 90), x => x.Connected,
				(xS, xC) =>
				{
					foreach (NetProtocolBaseV2 xBase in new[] { xS, xC }) { xBase.Encrypt = bEncrypt; xBase.EncryptionKey = m_acKey; }
					xS.ReceivedData += (_, sName, xData, _, sType) =>
					{
						lxServerGot.Enqueue((sName, xData, sType));
						// The server answers the branch request with two typed messages.
						if (sName == "chglog%$%STABLE")
						{
							xS.Send("chglog", "1.0.0\r\nFirst", typeof(string));
							xS.Send("count", 7L, typeof(long));
						}
					};
					xC.ReceivedData += (_, sName, xData, _, sType) => lxClientGot.Enqueue((sName, xData, sType));
					xS.Disconnected += _ => Interlocked.Increment(ref iDisconnected);
				});

			xClient.Send("ping", "PING");
			xClient.Send("empty", "");
			xClient.Send("amount", 42L);
			xClient.Send("chglog%$%STABLE", "Requesting branch info");
			WaitUntil(() => lxClientGot.Count >= 2);
			Thread.Sleep(200);

			// Of the four sends the server is expected to report only amount and the branch
			// request, with type names long and string; ping and the empty text are not raised.
			Assert.Equal(new[] { ("amount", (object)42L, "long"), ("chglog%$%STABLE", "Requesting branch info", "string") }, lxServerGot);
			Assert.Equal(new[] { ("chglog", (object)"1.0.0\r\nFirst", "string"), ("count", 7L, "long") }, lxClientGot);

			xServer.Stop();
			WaitUntil(() => iDisconnected > 0, 5000);
			Thread.Sleep(300);
			Assert.Equal(1, iDisconnected);
			xClient.Dispose();
			xServer.Dispose();
		}

		[Theory(Timeout = 60000)]
		[InlineData(false)]
		[InlineData(true)]
		public async Task V2FilesArriveAsTheUpdaterReceivesThem(bool bEncrypt)
		{
			// sTarget sits one level inside a temp folder that is never created here; the receiver
			// must build it, and the parent is deleted at the end.
			string sSource = TempDir(), sTarget = Path.Combine(TempDir(), "updater");
			string[] asRelative = { "a.bin", Path.Combine("sub", "b.txt"), Path.Combine("sub", "deeper", "c.bin") };
			byte[][] aacData = { RandomBytes(1_500_000), RandomBytes(500), RandomBytes(200_000) };
			for (int i = 0; i < asRelative.Length; i++)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(sSource, asRelative[i])));
				File.WriteAllBytes(Path.Combine(sSource, asRelative[i]), aacData[i]);
			}
			// -1 marks the count as never received, so a missing reply fails the check at the end.
			long lTotalFiles = -1;
			ConcurrentQueue<(string Path, long Size, long Shown)> lxFinished = new();
			(NetProtocolBaseV2 xServer, NetProtocolBaseV2 xClient) = Pair(
				x => new NetProtocolBaseV2(x, ENetProtocol.MD_TCP_STRING_BASE, ""), x => x.Listen(15, 90), x => x.Connect(null, 1500, 90), x => x.Connected,
				(xS, xC) =>
				{
					foreach (NetProtocolBaseV2 xBase in new[] { xS, xC }) { xBase.Encrypt = bEncrypt; xBase.EncryptionKey = m_acKey; }
					// The stand-in for the update server.
					xS.ReceivedData += (_, sName, _, _, _) =>
					{
						// The exchange: the client asks for the transfer, gets the file count as a
						// long, asks for a connection; the server listens and offers its port as a
						// long under file$connection$out, and the client connects there to receive
						// every file.
						if (sName == "update%$%transfer")
							xS.Send("update%$%transfer%$%filescount", (long)asRelative.Length);
						else if (sName == "file$connection$in")
							xS.SendFilesListener(asRelative.Select(x => Path.Combine(sSource, x)).ToArray(), asRelative);
					};
					// As 005 MainWindow: count, ask for the connection, receive on the offered port.
					xC.ReceivedData += (_, sName, xData, _, sType) =>
					{
						if (sName == "update%$%transfer%$%filescount" && sType == "long")
						{
							lTotalFiles = (long)xData;
							xC.Send("file$connection$in", "requesting outgoing connection", "");
						}
						else if (sName == "file$connection$out" && sType == "long")
							xC.ReceiveFilesConnector(new IPEndPoint(xC.Address.Address, (int)(long)xData), sTarget);
					};
					// Each transfer gets an ExpandoObject Tag holding the last progress value,
					// kept current by TotalProgressChanged so the finish handler can record it and
					// compare it with the size.
					xC.StartedFileTransmission += x =>
					{
						dynamic xEntry = new ExpandoObject();
						xEntry.Value = 0L;
						x.Tag = xEntry;
						x.TotalProgressChanged += (xFile, lDone) => xFile.Tag.Value = lDone;
					};
					xC.FinishedFileTransmission += x => lxFinished.Enqueue((x.RelativePath, x.Size, (long)x.Tag.Value));
				});

			xClient.Send("update%$%transfer", "Requesting file transfer", "");
			WaitUntil(() => lxFinished.Count == asRelative.Length, 20000);

			Assert.Equal(asRelative.Length, lTotalFiles);
			Assert.All(lxFinished, x => Assert.Equal(x.Size, x.Shown));
			for (int i = 0; i < asRelative.Length; i++)
				Assert.Equal(aacData[i], File.ReadAllBytes(Path.Combine(sTarget, asRelative[i])));
			xClient.Dispose();
			xServer.Dispose();
			Directory.Delete(sSource, true);
			Directory.Delete(Path.GetDirectoryName(sTarget), true);
		}

		[Fact(Timeout = 30000)]
		public async Task ListenServesAClientThatComesAfterTheFirstWindow()
		{
			IPEndPoint xEndPoint1 = new IPEndPoint(IPAddress.Loopback, FreePort()), xEndPoint2 = new IPEndPoint(IPAddress.Loopback, FreePort());
			using NetProtocolBaseV1 xServer1 = new NetProtocolBaseV1(xEndPoint1, ENetProtocol.UNKNOWN, ""), xClient1 = new NetProtocolBaseV1(xEndPoint1, ENetProtocol.V1_0, "");
			using NetProtocolBaseV2 xServer2 = new NetProtocolBaseV2(xEndPoint2, ENetProtocol.UNKNOWN, ""), xClient2 = new NetProtocolBaseV2(xEndPoint2, ENetProtocol.V2_0, "");
			// Servers are made with UNKNOWN and clients with V1_0 or V2_0, and both listens take 1
			// as their first argument; clients come only after 1500 ms, and both pairs must still
			// end connected within 5 s.
			Task xListening1 = Task.Run(() => xServer1.Listen(1, 90)), xListening2 = Task.Run(() => xServer2.Listen(1, 90));
			Thread.Sleep(1500);
			xClient1.Connect(null, 1500, 90);
			xClient2.Connect(null, 1500, 90);
			await Task.WhenAll(xListening1, xListening2).WaitAsync(TimeSpan.FromSeconds(5));
			Assert.True(xServer1.Connected && xClient1.Connected && xServer2.Connected && xClient2.Connected);
		}

		/// <summary>
		/// Listens on port 0, connects, accepts and stops the listener; the accepted connection
		/// stays open.
		/// </summary>
		static (TcpClient Server, TcpClient Client) RawPair()
		{
			TcpListener xListener = new TcpListener(IPAddress.Loopback, 0);
			xListener.Start();
			TcpClient xClient = new TcpClient();
			xClient.Connect((IPEndPoint)xListener.LocalEndpoint);
			TcpClient xServer = xListener.AcceptTcpClient();
			xListener.Stop();
			return (xServer, xClient);
		}

		[Fact(Timeout = 30000)]
		public async Task SimpleNetworkingKeepsTheCallersTimeoutAndFramesEmptyTexts()
		{
			(TcpClient xServer, TcpClient xClient) = RawPair();
			using (xServer)
			using (xClient)
			{
				NetworkStream xIn = xServer.GetStream();
				xIn.ReadTimeout = 3000;
				// With no data, a 200 ms receive gives the empty text, and the stream's own 3000
				// ms ReadTimeout is back afterwards.
				Assert.Equal("", SimpleNetworking.ReceiveString(xIn, true, 200));
				Assert.Equal(3000, xIn.ReadTimeout);
				// An empty text is framed so it arrives as its own empty message before next.
				SimpleNetworking.Send(xClient.GetStream(), "");
				SimpleNetworking.Send(xClient.GetStream(), "next");
				Assert.Equal("", SimpleNetworking.ReceiveString(xIn, true, 2000));
				Assert.Equal("next", SimpleNetworking.ReceiveString(xIn, true, 2000));
			}
		}

		[Fact(Timeout = 30000)]
		public async Task ReceiveJoinsALengthPrefixThatArrivesInPieces()
		{
			(TcpClient xA, TcpClient xB) = RawPair();
			(TcpClient xServer, TcpClient xClient) = RawPair();
			using (xA) using (xB) using (xServer) using (xClient)
			{
				// The first pair only captures the bytes of one complete V2 frame made by Send.
				new NetProtocolV2_0(ENetProtocol.V2_0).Send(xA, "split", "text", "");
				WaitUntil(() => xB.Available > 4);
				Thread.Sleep(100);
				byte[] acFrame = new byte[xB.Available];
				xB.GetStream().ReadExactly(acFrame);

				ConcurrentQueue<string> lsGot = new();
				NetProtocolV2_0 xProtocol = new NetProtocolV2_0(ENetProtocol.V2_0) { Running = true };
				xProtocol.ReceivedData += (sName, _, _, _) => lsGot.Enqueue(sName);
				Task xLoop = Task.Run(() => xProtocol.Receive(xServer, 10));
				// One byte, a 300 ms pause, then the rest, so the frame's start arrives split; the
				// loop must still report split.
				xClient.GetStream().Write(acFrame, 0, 1);
				Thread.Sleep(300);
				xClient.GetStream().Write(acFrame, 1, acFrame.Length - 1);
				// Also stops waiting if the loop ends, so a dead loop fails the assert instead of
				// the wait.
				WaitUntil(() => lsGot.Count > 0 || xLoop.IsCompleted, 5000);
				Assert.Equal(new[] { "split" }, lsGot);
				xProtocol.Running = false;
			}
		}

		[Fact(Timeout = 30000)]
		public async Task V1ReceiveEndsWhenThePeerClosesMidMessage()
		{
			(TcpClient xServer, TcpClient xClient) = RawPair();
			using (xServer)
			{
				NetProtocolV1_0 xProtocol = new NetProtocolV1_0(ENetProtocol.V1_0) { Running = true };
				Task xLoop = Task.Run(() => xProtocol.Receive(xServer, 0));
				// A length of 100 in the machine's byte order followed by only 10 bytes, then the
				// peer closes; the loop must end within 5 s.
				xClient.GetStream().Write(BitConverter.GetBytes(100).Concat(new byte[10]).ToArray());
				Thread.Sleep(300);
				xClient.Close();
				Assert.True(xLoop.Wait(5000), "the receive loop spins on a closed stream");
			}
		}

		[Fact]
		public void ProgressionRoutineRunsEveryStepOnce()
		{
			ProgressionRoutine xRoutine = new ProgressionRoutine();
			List<int> liRan = new List<int>();
			// Each HandleProgress runs one step: InProgress after the first, Finished after the
			// second, and a third call returns null and runs nothing.
			xRoutine.SetFuncs(new Func<object, object[]>[] { _ => { liRan.Add(1); return null; }, _ => { liRan.Add(2); return null; } });
			xRoutine.HandleProgress();
			Assert.Equal(ProgressState.InProgress, xRoutine.State);
			xRoutine.HandleProgress();
			Assert.Equal(ProgressState.Finished, xRoutine.State);
			Assert.Null(xRoutine.HandleProgress());
			Assert.Equal(new[] { 1, 2 }, liRan);
		}
	}
}
