/*
 * Exchanges JSON messages over TCP and arranges file transfers. Each outgoing value is wrapped in
 * a DataV1_0, serialized, optionally AES-encrypted and written with a 4-byte length prefix by the
 * private Send; Receive loops on a connection, decoding such frames into ReceivedData until
 * Running is cleared, the peer disconnects or the idle timeout passes. File transfers run through
 * a fresh NetFileProtocolV1_0 that gets this instance's Encrypt, key and event handlers. They use
 * either a second connection, announced by port in a "file$connection$out" message or dialed
 * directly, or the current one under a lock on the TcpClient.
 */
using SyriNex.Core.Cryptography;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SyriNex.Network.Protocols
{
	/// <summary>
	/// Protocol that uses TcpClient and NetworkStreams to communicate
	/// </summary>
	public class NetProtocolV1_0:INetProtocolV1
    {
		/// <summary>
		/// Must be true before Receive is called; Receive clears it when it exits, and setting it
		/// false from elsewhere stops the loop at its next pass.
		/// </summary>
		public bool Running { get; set; }
		public event Action<string, object, string, Type> ReceivedData = delegate { };
		public event Action<Exception> UnexpectedExceptions = delegate { };

		public event Action<FileDataV1> StartedFileTransmission = delegate { };
		public event Action<FileDataV1> FinishedFileTransmission = delegate { };
		public event Action<string> Log = delegate { };
		public event Action<long> DataTransfer = delegate { };

		public event Action StoppedReceiving = delegate { };
		
		public bool Encrypt { get; set; }
		public byte[] EncryptionKey { private get; set; }
		/// <summary>
		/// Defaults to 100, but the constructor always overwrites it with the enum value.
		/// </summary>
		public int Version { get; } = 100;

		/// <summary>
		/// Null members are left out of the JSON, and an unknown member in incoming JSON makes
		/// deserialization throw, which ends the Receive loop through UnexpectedExceptions.
		/// </summary>
		private JsonSerializerSettings m_xJsonSettings = 
			new JsonSerializerSettings
				{
					NullValueHandling = NullValueHandling.Ignore,
					MissingMemberHandling = MissingMemberHandling.Error,
					Formatting = Newtonsoft.Json.Formatting.None,
					ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
					StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
				};

		public NetProtocolV1_0(ENetProtocol eVersion)
		{
			Version = (int)eVersion;
		}

		/// <summary>
		/// Send a basic string message via TCP connection
		/// </summary>
		/// <param name="xClient"></param>
		/// <param name="sHeader"></param>
		/// <param name="sText"></param>
		/// <param name="sReserved"></param>
		public void Send(TcpClient xClient, string sHeader, string sText, string sReserved)
		{
			try
			{
				// An empty string sends nothing, so the remote side gets no message for it; a null
				// string throws.
				if (sText.Length == 0) { return; }
				var xData = new DataV1_0(sHeader, sText, sText.GetType(), sReserved);

				Send(xClient, xData);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Send bytes via TCP connection
		/// </summary>
		/// <param name="xClient"></param>
		/// <param name="sHeader"></param>
		/// <param name="lAmount"></param>
		/// <param name="sReserved"></param>
		public void Send(TcpClient xClient, string sHeader, long lAmount, string sReserved)
		{
			try
			{
				// Unlike the other overloads there is no empty check; RequestConnection uses this
				// overload to announce a port and ReceiveFileCurrentConnection to send -1.
				DataV1_0 xData = new DataV1_0(sHeader, lAmount, lAmount.GetType(), sReserved);

				Send(xClient, xData);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Send byte[] via TCP connection.
		/// </summary>
		/// <param name="xClient"></param>
		/// <param name="sHeader"></param>
		/// <param name="acBytes">Bytes</param>
		/// <param name="sReserved"></param>
		public void Send(TcpClient xClient, string sHeader, byte[] acBytes, string sReserved)
		{
			try
			{
				if (acBytes.Length == 0) { return; }
				var xData = new DataV1_0(sHeader, acBytes, acBytes.GetType(), sReserved);

				Send(xClient, xData);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Send object via TCP connection.
		/// </summary>
		/// <param name="xClient"></param>
		/// <param name="sHeader"></param>
		/// <param name="Data"></param>
		/// <param name="Type"></param>
		/// <param name="sReserved"></param>
		public void Send(TcpClient xClient, string sHeader, object Data, Type Type, string sReserved)
		{
			try
			{
				if (Data == null) { return; }

				DataV1_0 xData = new DataV1_0(sHeader, Data, Type, sReserved);

				Send(xClient, xData);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Super Send!, handles full transmission, encryption, byte atomization, etc etc.
		/// </summary>
		/// <param name="xClient"></param>
		/// <param name="xData"></param>
		private void Send(TcpClient xClient,DataV1_0 xData)
		{
			// The frame is the length as a 4-byte Int32 in the machine's byte order, then the
			// encrypted bytes or the UTF-16 JSON, with length and payload written in one Write.
			try
			{
				string sRawString = JsonConvert.SerializeObject(xData, m_xJsonSettings);

				byte[] acData = new byte[0];

				NetworkStream xStream = xClient.GetStream();

				// Locking xClient serializes this with the Receive loop and the file methods,
				// which lock the same object; C# locks are reentrant, so calls made inside those
				// locks don't deadlock.
				lock (xClient)
				{
					if (Encrypt)
					{
						//AES
						Log("Encrypted Send-----------");
						Log("Send -> Bytes pre encrypt - " + Encoding.Unicode.GetBytes(sRawString).Length.ToString());

						acData = Crypto.Encrypt_AES_FromString(sRawString, EncryptionKey);
						Log("Send -> bytes - " + BitConverter.ToString(acData));
					}
					else
					{
						acData = Encoding.Unicode.GetBytes(sRawString);
					}

					// From here on acData includes the prefix, so DataTransfer reports payload
					// plus 4, e.g. 104 for a 100-byte payload.
					acData = BitConverter.GetBytes(acData.Length).Concat(acData).ToArray();

					xStream.Write(acData, 0, acData.Length);
					xStream.Flush();
				}

				if (ProtocolSettings.CallDataTransfer)
				{
					DataTransfer(acData.Length);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Starts a TCP listener to send file to remote host, and sends a transmisison request to remote host with TcpClient xClient
		/// </summary>
		/// <param name="xClient"></param>
		/// <param name="sFilePath"></param>
		/// <param name="sRelativePath"></param>
		/// <param name="sReserved"></param>
		/// <returns></returns>
		public Task SendFileListener(TcpClient xClient, string sFilePath, string sRelativePath, string sReserved = "")
		{
			Task<TcpClient> xConTask;
			try
			{
				Log("Trying to connect to remote location for file transfer");

				//set up connection
				xConTask = RequestConnection(xClient, sFilePath + "||" + sReserved);

				// The returned task is the continuation, which runs even when connecting failed;
				// then reading Result throws, the client isn't disposed, and the error is raised
				// through UnexpectedExceptions here as well as inside RequestConnection.
				return xConTask.ContinueWith(
					(TcpClient) =>
					{
						try
						{
							Log("Connected to remote location for file transfer");

							NetFileProtocolV1_0 xProtocol = new NetFileProtocolV1_0()
							{
								EncryptionKey = this.EncryptionKey,
								Encrypt = Encrypt
							};

							// Adding the events copies the handlers subscribed to this instance
							// right now; later subscriptions are not forwarded, and the -= lines
							// remove these after the transfer.
							xProtocol.Log += this.Log;
							xProtocol.BytesTransmissioned += this.DataTransfer;
							xProtocol.StartedFileTransmission += this.StartedFileTransmission;
							xProtocol.FinishedFileTransmission += this.FinishedFileTransmission;
							// The name, relative path and size come from the local file; FileInfo
							// throws if sFilePath doesn't exist, which lands in the catch below.
							xProtocol.SendFile(xConTask.Result, new FileDataV1(Path.GetFileName(sFilePath), sRelativePath, new FileInfo(sFilePath).Length, sReserved), sFilePath);
							xProtocol.StartedFileTransmission -= this.StartedFileTransmission;
							xProtocol.FinishedFileTransmission -= this.FinishedFileTransmission;
							xProtocol.BytesTransmissioned -= this.DataTransfer;
							xProtocol.Log -= this.Log;

							xConTask.Result.Dispose();
						}
						catch (Exception ex)
						{
							// Result is read only when the connection succeeded, since reading it
							// on a faulted task would throw again inside the catch.
							if (xConTask.IsCompletedSuccessfully) { xConTask.Result.Dispose(); }
							UnexpectedExceptions(ex);
						}
					}
				);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Connects to a TCP listener and starts protocol to send file to remote host
		/// </summary>
		/// <param name="xRemoteAddress"></param>
		/// <param name="sFilePath"></param>
		/// <param name="sRelativePath"></param>
		/// <param name="sReserved"></param>
		/// <returns></returns>
		public Task SendFileConnector(IPEndPoint xRemoteAddress, string sFilePath, string sRelativePath, string sReserved = "")
		{
			Task<TcpClient> xConTask;
			try
			{
				Log("Trying to connect to remote location for file transfer");

				//set up connection
				xConTask = ConnectConnection(xRemoteAddress);

				// Same continuation as SendFileListener, but the connection is dialed to
				// xRemoteAddress instead of accepted.
				return xConTask.ContinueWith(
					(TcpClient) =>
					{
						try
						{
							Log("Connected to remote location for file transfer");

							NetFileProtocolV1_0 xProtocol = new NetFileProtocolV1_0()
							{
								EncryptionKey = this.EncryptionKey,
								Encrypt = Encrypt
							};

							xProtocol.Log += this.Log;
							xProtocol.BytesTransmissioned += this.DataTransfer;
							xProtocol.StartedFileTransmission += this.StartedFileTransmission;
							xProtocol.FinishedFileTransmission += this.FinishedFileTransmission;
							xProtocol.SendFile(xConTask.Result, new FileDataV1(Path.GetFileName(sFilePath), sRelativePath, new FileInfo(sFilePath).Length, sReserved), sFilePath);
							xProtocol.StartedFileTransmission -= this.StartedFileTransmission;
							xProtocol.FinishedFileTransmission -= this.FinishedFileTransmission;
							xProtocol.BytesTransmissioned -= this.DataTransfer;
							xProtocol.Log -= this.Log;

							xConTask.Result.Dispose();
						}
						catch (Exception ex)
						{
							if (xConTask.IsCompletedSuccessfully) { xConTask.Result.Dispose(); }
							UnexpectedExceptions(ex);
						}
					});
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Starts a TCP listener, sends its port to the remote host with TcpClient xClient and receives a file on it.
		/// </summary>
		/// <param name="xClient"></param>
		/// <param name="sDirectory"></param>
		/// <param name="sFileName"></param>
		/// <param name="sReserved"></param>
		/// <returns></returns>
		public Task ReceiveFileNewConnectionListener(TcpClient xClient, string sDirectory, string sFileName, string sReserved = "")
		{
			Task<TcpClient> xConTask;
			try
			{
				// The extra text is the file name and sReserved joined by "||", sent with the
				// listener port in the announcing message.
				xConTask = RequestConnection(xClient, sFileName + "||" + sReserved);

				// NotOnFaulted skips the continuation if connecting failed, so the returned task
				// ends canceled; the failure was already raised through UnexpectedExceptions.
				return xConTask.ContinueWith(
					(TcpClient) =>
					{
						try
						{
							Log("Client connected for file transfer");

							NetFileProtocolV1_0 xProtocol = new NetFileProtocolV1_0()
							{
								EncryptionKey = this.EncryptionKey,
								Encrypt = Encrypt
							};

							xProtocol.Log += this.Log;
							xProtocol.BytesTransmissioned += this.DataTransfer;
							xProtocol.StartedFileTransmission += this.StartedFileTransmission;
							xProtocol.FinishedFileTransmission += this.FinishedFileTransmission;
							xProtocol.ReceiveFile(xConTask.Result, sDirectory);
							xProtocol.StartedFileTransmission -= this.StartedFileTransmission;
							xProtocol.FinishedFileTransmission -= this.FinishedFileTransmission;
							xProtocol.BytesTransmissioned -= this.DataTransfer;
							xProtocol.Log -= this.Log;

							xConTask.Result.Dispose();
						}
						catch (Exception ex)
						{
							if (xConTask.IsCompletedSuccessfully) { xConTask.Result.Dispose(); }
							UnexpectedExceptions(ex);
						}
					},TaskContinuationOptions.NotOnFaulted
				);
			}
			catch
			{
				throw;
			}
		}


		//Asynchronously connects to a tcp listener and starts a NetFileProtocol to download a file
		public Task ReceiveFileNewConnectionConnector(IPEndPoint xRemoteAddress, string sDirectory, string sFileName, string sReserved = "")
		{
			Task<TcpClient> xConTask;
			try
			{
				// Dials out instead of listening; otherwise as ReceiveFileNewConnectionListener.
				xConTask = ConnectConnection(xRemoteAddress);

				return xConTask.ContinueWith(
					(TcpClient) =>
					{
						try
						{
							Log("Client connected for file transfer");


							NetFileProtocolV1_0 xProtocol = new NetFileProtocolV1_0()
							{
								EncryptionKey = this.EncryptionKey,
								Encrypt = this.Encrypt
							};
							xProtocol.Log += this.Log;
							xProtocol.BytesTransmissioned += this.DataTransfer;
							xProtocol.StartedFileTransmission += this.StartedFileTransmission;
							xProtocol.FinishedFileTransmission += this.FinishedFileTransmission;
							xProtocol.ReceiveFile(xConTask.Result, sDirectory);
							xProtocol.StartedFileTransmission -= this.StartedFileTransmission;
							xProtocol.FinishedFileTransmission -= this.FinishedFileTransmission;
							xProtocol.BytesTransmissioned -= this.DataTransfer;
							xProtocol.Log -= this.Log;

							xConTask.Result.Dispose();
						}
						catch (Exception ex)
						{
							if (xConTask.IsCompletedSuccessfully) { xConTask.Result.Dispose(); }
							UnexpectedExceptions(ex);
						}
					}, TaskContinuationOptions.NotOnFaulted
				);
			}
			catch
			{
				throw;
			}
		}

		//just starts a NetFileProtocol to download a file, no listeners needed
		public void ReceiveFileCurrentConnection(TcpClient xClient, string sDirectory, string sFileName, string sReserved = "")
		{
			try
			{
				// Holding the lock on xClient for the whole transfer keeps the Receive loop, which
				// reads each frame under the same lock, from taking file bytes as a message.
				lock (xClient)
				{
					// The -1 goes out as the value, with the file name and sReserved joined by
					// "||" as the reserved text.
					Send(xClient, "file$connection", -1,sFileName + "||" + sReserved);

					Log("Starting file transfer on current connection.");

					NetFileProtocolV1_0 xProtocol = new NetFileProtocolV1_0()
					{
						EncryptionKey = this.EncryptionKey,
						Encrypt = this.Encrypt
					};
					xProtocol.Log += this.Log;
					xProtocol.BytesTransmissioned += this.DataTransfer;
					xProtocol.StartedFileTransmission += this.StartedFileTransmission;
					xProtocol.FinishedFileTransmission += this.FinishedFileTransmission;
					xProtocol.ReceiveFile(xClient, sDirectory);
					xProtocol.StartedFileTransmission -= this.StartedFileTransmission;
					xProtocol.FinishedFileTransmission -= this.FinishedFileTransmission;
					xProtocol.BytesTransmissioned -= this.DataTransfer;
					xProtocol.Log -= this.Log;
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Sends the files on the current connection: their count, then each header and its bytes, each answered with "ok".
		/// The remote side takes them with ReceiveFiles.
		/// </summary>
		public void SendFiles(TcpClient xClient, (string, byte[])[] ascxFiles, string sReserved = "")
		{
			try
			{
				lock (xClient)
				{
					NetFileProtocolV1_0 xProtocol = new NetFileProtocolV1_0()
					{
						EncryptionKey = this.EncryptionKey,
						Encrypt = this.Encrypt
					};
					xProtocol.Log += this.Log;
					xProtocol.BytesTransmissioned += this.DataTransfer;
					xProtocol.StartedFileTransmission += this.StartedFileTransmission;
					xProtocol.FinishedFileTransmission += this.FinishedFileTransmission;
					// The count goes out first through NetFileProtocolV1_0's static Send;
					// ReceiveFiles reads it with the static ReceiveInt.
					NetFileProtocolV1_0.Send(xClient.GetStream(), ascxFiles.Length);
					foreach ((string sRelativePath, byte[] acBytes) in ascxFiles)
					{
						// sRelativePath serves as both the relative path and, through
						// Path.GetFileName, the name; each file's bytes are read from a
						// MemoryStream over its array.
						xProtocol.SendFile(xClient, new FileDataV1(Path.GetFileName(sRelativePath), sRelativePath, acBytes.Length, sReserved), new MemoryStream(acBytes));
					}
					xProtocol.StartedFileTransmission -= this.StartedFileTransmission;
					xProtocol.FinishedFileTransmission -= this.FinishedFileTransmission;
					xProtocol.BytesTransmissioned -= this.DataTransfer;
					xProtocol.Log -= this.Log;
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Receives the files that the remote side sends with SendFiles on the current connection into sDirectory.
		/// </summary>
		public void ReceiveFiles(TcpClient xClient, string sDirectory)
		{
			try
			{
				lock (xClient)
				{
					NetFileProtocolV1_0 xProtocol = new NetFileProtocolV1_0()
					{
						EncryptionKey = this.EncryptionKey,
						Encrypt = this.Encrypt
					};
					xProtocol.Log += this.Log;
					xProtocol.BytesTransmissioned += this.DataTransfer;
					xProtocol.StartedFileTransmission += this.StartedFileTransmission;
					xProtocol.FinishedFileTransmission += this.FinishedFileTransmission;
					// Reads the file count with a 10_000 timeout; a count of 0 or less receives no
					// files.
					int iAmount = NetFileProtocolV1_0.ReceiveInt(xClient.GetStream(), 10_000);
					for (int i = 0; i < iAmount; i++)
					{
						xProtocol.ReceiveFile(xClient, sDirectory);
					}
					xProtocol.StartedFileTransmission -= this.StartedFileTransmission;
					xProtocol.FinishedFileTransmission -= this.FinishedFileTransmission;
					xProtocol.BytesTransmissioned -= this.DataTransfer;
					xProtocol.Log -= this.Log;
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Loop that runs until receiving is false or indefinite configured Running boolean.
		/// </summary>
		/// <param name="xClient"></param>
		/// <param name="iTimeout"></param>
		public void Receive(TcpClient xClient,int iTimeout = 90)
		{
			try
			{
				int iRead = 0;
				bool bPending = false;

				NetworkStream xStream = xClient.GetStream();

				// With a 1000 ms read timeout a blocking Read throws IOException after a second of
				// silence, which the catch below treats as idle unless a frame is half read.
				xStream.ReadTimeout = 1000;
				xClient.ReceiveTimeout = 1000;

				int iSleepCounter = 0;

				Stopwatch xWatch = new Stopwatch();

				// iTimeout counts seconds of idleness, because the watch restarts after each
				// message; 0 or less disables it.
				if(iTimeout > 0)
				{
					xWatch.Start();
				}

				while (Running)
				{
					if (xClient == null || !xClient.Connected || xStream == null)
					{
						return;
					}

					if ((iTimeout > 0 && xWatch.Elapsed.TotalSeconds > iTimeout))
					{
						return;
					}

					// With no bytes waiting the loop sleeps 25 ms up to 21 times, about 525 ms,
					// then resets the counter and falls through to a blocking Read bounded by the
					// read timeout.
					if (xClient.Available == 0)
					{
						if (iSleepCounter++ <= 20)
						{
							Thread.Sleep(25);
							continue;
						}
						else
						{
							iSleepCounter = 0;
						}
					}

					try
					{
						byte[] acLength = new byte[4];

						iRead = 0;
						int iLength = 0;

						lock (xClient)
						{
							int iHeader = xStream.Read(acLength, 0, 4);
							// Read returns 0 when the peer has closed; the loop goes round and the
							// checks at the top decide whether to stop.
							if (iHeader == 0)
							{
								continue;
							}
							// From here until the frame is decoded, bPending makes an IOException
							// end the loop, since the stream position would be inside a frame.
							bPending = true;
							// A header that arrives in pieces is completed here; the peer closing
							// mid-header ends the loop.
							while (iHeader < 4)
							{
								int iPart = xStream.Read(acLength, iHeader, 4 - iHeader);
								if (iPart == 0) { return; }
								iHeader += iPart;
							}

							iLength = BitConverter.ToInt32(acLength, 0);

							// A negative length is refused, and memory grows only with the bytes that arrive.
							acLength = SimpleNetworking._ReceiveBytes(xStream, iLength);
							iRead = iLength;
							bPending = false;

							if (ProtocolSettings.CallDataTransfer)
							{
								// Counts the 4-byte prefix as well, matching what Send reports for
								// the same frame.
								DataTransfer(iRead + 0x4);
							}

							string sRawString = "";

							if (Encrypt)
							{
								// acLength now holds the whole payload; an encrypted payload is
								// decrypted as one unit, a plain one decoded as UTF-16.
								sRawString = Crypto.Decrypt_AES_ToString(acLength, EncryptionKey);
							}
							else
							{
								sRawString = Encoding.Unicode.GetString(acLength, 0, iLength);
							}

							DataV1_0 xOutData = JsonConvert.DeserializeObject<DataV1_0>(sRawString, m_xJsonSettings);

							// Reserved is passed before Type, the order of the ReceivedData
							// signature.
							ReceivedData(
								xOutData.Name,
								xOutData.Data,
								xOutData.Reserved,
								xOutData.Type
							);
						}

						if (iTimeout > 0)
						{
							xWatch.Restart();
						}
					}
					catch (IOException)
					{
						Log("IOException");
						// A timeout with no frame in progress just idles; one in the middle of a
						// frame ends the loop.
						if (bPending) { return; }
						continue;
					}
					catch (ObjectDisposedException) {
						// The stream or client was disposed, so the loop stops without raising
						// UnexpectedExceptions.
						break;
					}
					catch
					{
						// Any other failure, such as a JSON or decryption error, leaves the loop
						// and is reported through UnexpectedExceptions below.
						throw;
					}
				}
			}
			catch (Exception ex)
			{
				UnexpectedExceptions(ex);
			}
			finally
			{
				// Every exit path, including a return from inside the loop, clears Running and
				// raises StoppedReceiving once.
				Running = false;
				StoppedReceiving();
			}
		}

		//Asynchronously will return a connection result.
		private Task<TcpClient> ConnectConnection(IPEndPoint xRemoteAddress)
		{
			try
			{
				// Connection failures are raised through UnexpectedExceptions and rethrown, so the
				// returned task faults.
				return Task.Run(() =>
					{
						try
						{
							TcpClient xClient = new();
							xClient.Connect(xRemoteAddress);
							return xClient;
						}
						catch (Exception ex)
						{
							UnexpectedExceptions(ex);
							throw;
						}
					});
			}
			catch
			{
				throw;
			}
		}

		//Starts a listener and sends its port number to the remote host through TcpClient xClient, then asynchronously accepts the connection.
		private Task<TcpClient> RequestConnection(TcpClient xClient, string sExtra)
		{
			TcpListener xListener;

			try
			{
				// Port 0 lets the system pick a free port on all interfaces; the listener is
				// started before the port is announced, so the remote side can connect right away.
				xListener = new TcpListener(IPAddress.Any, 0);

				xListener.Start();

				// The port is sent as a long value under the "file$connection$out" header, with
				// sExtra as the reserved text.
				Send(xClient, "file$connection$out", ((IPEndPoint)xListener.LocalEndpoint).Port, sExtra);

				Log("Listening for file transport on port " + ((IPEndPoint) xListener.LocalEndpoint).Port.ToString());


				return Task.Run(() =>
				{
					try
					{
						return xListener.AcceptTcpClient();
					}
					catch (Exception ex)
					{
						UnexpectedExceptions(ex);
						throw;
					}
					finally
					{
						// Stopping after the single accept, or on failure, means each announced
						// port takes exactly one connection.
						xListener.Stop();
					}
				});
			}
			catch
			{
				throw;
			}
		}
	}
}
