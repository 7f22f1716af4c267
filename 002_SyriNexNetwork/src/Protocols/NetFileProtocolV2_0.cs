/*
 * Moves one file at a time over a TCP stream, framing each text message as a 4-byte length prefix
 * followed by UTF-16 bytes. The sender writes the file's JSON header as one frame, streams the
 * content in chunks of at most 1,000,000 bytes, then blocks on Receive for the reply that
 * ReceiveFile sends as "ok" after writing the file. With Encrypt set, each chunk is AES-encrypted
 * through Crypto and preceded by its own 4-byte length, so both ends need the same Encrypt setting
 * and key. Progress flows from FileDataV2.AddProcess through its step event into
 * BytesTransmissioned.
 */
using SyriNex.Core.Cryptography;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace SyriNex.Network.Protocols
{
    //By default the support encryption is disabled. Enable if needed
    public sealed class NetFileProtocolV2_0 : INetFileProtocolV2
    {	
		public bool Encrypt { get; set; }
		public byte[] EncryptionKey { private get; set; }

		#region Events
		public event Action<string> Log = delegate { };
		public event Action<FileDataV2> StartedFileTransmission = delegate { };
		public event Action<FileDataV2> FinishedFileTransmission = delegate { };

		public event Action<long> BytesTransmissioned = delegate { };
		#endregion


		/// <summary>
		/// MissingMemberHandling.Error makes a header with an unknown JSON member throw on
		/// deserializing, so both ends need matching FileDataV2 members.
		/// </summary>
		private JsonSerializerSettings m_xJsonSettings = 
			new JsonSerializerSettings
			{
				NullValueHandling = NullValueHandling.Include,
				MissingMemberHandling = MissingMemberHandling.Error,
				Formatting = Newtonsoft.Json.Formatting.None,
				StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
			};

		/// <summary>
		/// The frame is the Int32 length from BitConverter in the machine's byte order, then the
		/// UTF-16 bytes; the lock keeps the two writes from interleaving with another writer that
		/// locks the same stream.
		/// </summary>
		public void Send(TcpClient xClient, string sText)
		{
			try
			{
				var bytes = Encoding.Unicode.GetBytes(sText);
				var lenBytes = BitConverter.GetBytes(bytes.Length);

				var xStream = xClient.GetStream();

				lock (xStream)
				{
					xStream.Write(lenBytes, 0, lenBytes.Length);
					xStream.Write(bytes, 0, bytes.Length);
				}
			}
			catch
			{
				throw;
			}
		}

		public void Send(TcpClient xClient, FileDataV2 xFileData)
		{
			try
			{
				string serialObject = JsonConvert.SerializeObject(xFileData, m_xJsonSettings);

				var bytes = Encoding.Unicode.GetBytes(serialObject);
				var lenBytes = BitConverter.GetBytes(bytes.Length);

				var xStream = xClient.GetStream();

				lock (xStream)
				{
					xStream.Write(lenBytes, 0, lenBytes.Length);
					xStream.Write(bytes, 0, bytes.Length);
					xStream.Flush();
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Writes only the 4-byte length that precedes an encrypted chunk; ReceiveInt reads it on
		/// the other side.
		/// </summary>
		public void Send(NetworkStream xNetworkWriter,int iAmount)
		{
			try
			{
				lock (xNetworkWriter)
				{
					var lenBytes = BitConverter.GetBytes(iAmount);
					xNetworkWriter.Write(lenBytes, 0, 4);

					xNetworkWriter.Flush();
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Raises both socket timeouts to 60 seconds for the transfer and restores the caller's
		/// values in finally, which also raises FinishedFileTransmission when the transfer fails.
		/// </summary>
		public void SendFile(TcpClient xClient,FileDataV2 xFileData,string sFilePath)
		{
			int TimeOut = xClient.ReceiveTimeout;
			int iSendTimeout = xClient.SendTimeout;
			int iTransferTimeout = 60000;

			try
			{
				xFileData.ProgressStepChanged += FileData_ProgressStepChanged;

				StartedFileTransmission(xFileData);

				xClient.ReceiveTimeout = iTransferTimeout;
				xClient.SendTimeout = iTransferTimeout;

				Send(xClient, xFileData);

				NetworkStream outStream = xClient.GetStream();
				// For 2,500,000 bytes the chunks are 1,000,000, 1,000,000, then 500,000 after the
				// trim below; a zero-byte file skips the loop, so only the header is sent.
				int iBuffer = xFileData.Size > 1000000 ? 1000000 : (int)xFileData.Size;
				byte[] fileBytes;

				using (FileStream fin = new FileStream(sFilePath, FileMode.Open, FileAccess.Read))
				{
					using (BinaryReader bin = new BinaryReader(fin))
					{
						lock (outStream)
						{
							while (xFileData.TransmissionProgress < xFileData.Size)
							{
								fileBytes = new byte[iBuffer];
								// ReadExactly throws EndOfStreamException if the file holds fewer
								// bytes than the header's Size.
								bin.BaseStream.ReadExactly(fileBytes, 0, fileBytes.Length);

								//1MB chunks
								if (Encrypt)
								{
									fileBytes = Crypto.Encrypt_AES_FromByte(fileBytes, EncryptionKey);
									// The ciphertext length differs from the chunk length, so it
									// is sent ahead for the receiver to know how much to read.
									Send(outStream, fileBytes.Length);
								}

								outStream.Write(fileBytes, 0, fileBytes.Length);

								xFileData.AddProcess(iBuffer);

								// Shrinks the last chunk so the loop stops exactly at Size.
								if (xFileData.TransmissionProgress + iBuffer > xFileData.Size)
								{
									iBuffer = (int)(xFileData.Size - xFileData.TransmissionProgress);
								}
							}

							outStream.Flush();

							//Wait for response
							Receive(xClient, iTransferTimeout);
						}
					}
				}
			}
			catch
			{
				throw;
			}
			finally
			{	
				FinishedFileTransmission(xFileData);
				xFileData.ProgressStepChanged -= FileData_ProgressStepChanged;

				xClient.ReceiveTimeout = TimeOut;
				xClient.SendTimeout = iSendTimeout;
			}
		}

		/// <summary>
		/// Same flow as the path overload, but reads from the given stream at its current position;
		/// disposing the BinaryReader also disposes that stream.
		/// </summary>
		public void SendFile(TcpClient xClient, FileDataV2 xFileData, Stream xFileStream)
		{
			int TimeOut = xClient.ReceiveTimeout;
			int iSendTimeout = xClient.SendTimeout;
			int iTransferTimeout = 60000;

			try
			{
				xFileData.ProgressStepChanged += FileData_ProgressStepChanged;

				StartedFileTransmission(xFileData);

				xClient.ReceiveTimeout = iTransferTimeout;
				xClient.SendTimeout = iTransferTimeout;

				Send(xClient, xFileData);

				NetworkStream xNetworkStream = xClient.GetStream();
				int iBuffer = xFileData.Size > 1000000 ? 1000000 : (int)xFileData.Size;
				byte[] acBytes;

				using (BinaryReader xReader = new BinaryReader(xFileStream))
				{
					lock (xNetworkStream)
					{
						while (xFileData.TransmissionProgress < xFileData.Size)
						{
							acBytes = new byte[iBuffer];
							xReader.BaseStream.ReadExactly(acBytes, 0, acBytes.Length);

							//1MB chunks
							if (Encrypt)
							{
								acBytes = Crypto.Encrypt_AES_FromByte(acBytes, EncryptionKey);
								Send(xNetworkStream, acBytes.Length);
							}

							xNetworkStream.Write(acBytes, 0, acBytes.Length);

							xFileData.AddProcess(iBuffer);

							if (xFileData.TransmissionProgress + iBuffer > xFileData.Size)
							{
								iBuffer = (int)(xFileData.Size - xFileData.TransmissionProgress);
							}
						}

						xNetworkStream.Flush();

						//Wait for response
						Receive(xClient, iTransferTimeout);
					}
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				FinishedFileTransmission(xFileData);
				xFileData.ProgressStepChanged -= FileData_ProgressStepChanged;

				xClient.ReceiveTimeout = TimeOut;
				xClient.SendTimeout = iSendTimeout;
			}
		}

		/// <summary>
		/// Reads one length-prefixed frame and decodes it as UTF-16, using iTimeout milliseconds as
		/// the read timeout and putting the previous timeout back afterwards.
		/// </summary>
		public string Receive(TcpClient xClient, int iTimeout = 10000)
		{
			try
			{
				byte[] acLength = new byte[4];
				byte[] acRaw;
				int iLength;

				var inStream = xClient.GetStream();

				int TimeOut = inStream.ReadTimeout;
				inStream.ReadTimeout = iTimeout;

				lock (inStream)
				{
					inStream.ReadExactly(acLength, 0, 4);
					iLength = BitConverter.ToInt32(acLength, 0);

					acRaw = SimpleNetworking._ReceiveBytes(inStream, iLength);

				}

				inStream.ReadTimeout = TimeOut;

				return Encoding.Unicode.GetString(acRaw);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Reads the 4-byte length written by Send(NetworkStream, int), with the same temporary
		/// read timeout as Receive.
		/// </summary>
		public int ReceiveInt(NetworkStream xNetworkReader, int iTimeout = 10000)
		{
			try
			{
				lock (xNetworkReader)
				{
					var lenBytes = new byte[4];

					int TimeOut = xNetworkReader.ReadTimeout;

					xNetworkReader.ReadTimeout = iTimeout;

					xNetworkReader.ReadExactly(lenBytes, 0, 4);

					xNetworkReader.ReadTimeout = TimeOut;

					return BitConverter.ToInt32(lenBytes, 0);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Reads the JSON header frame, resolves and checks the target path under
		/// sDestinationFolder, writes the content chunk by chunk, then answers "ok" so the sender's
		/// SendFile can return.
		/// </summary>
		public void ReceiveFile(TcpClient xClient, string sDestinationFolder)
		{
			FileDataV2 xInFile = null;
			int TimeOut = xClient.ReceiveTimeout;
			int iSendTimeout = xClient.SendTimeout;
			int iStreamTimeout = 5000;
			int iTransferTimeout = 60000;

			try
			{
				byte[] acLength = new byte[4];

				CheckDirectoryPath(ref sDestinationFolder);

				xClient.ReceiveTimeout = iTransferTimeout;
				xClient.SendTimeout = iTransferTimeout;

				byte[] acRaw;
				int iLength;

				var inStream = xClient.GetStream();
				iStreamTimeout = inStream.ReadTimeout;
				inStream.ReadTimeout = iTransferTimeout;

				lock (inStream)
				{
					inStream.ReadExactly(acLength, 0, 4);
					iLength = BitConverter.ToInt32(acLength, 0);
					acRaw = SimpleNetworking._ReceiveBytes(inStream, iLength);

					xInFile = JsonConvert.DeserializeObject<FileDataV2>(Encoding.Unicode.GetString(acRaw), m_xJsonSettings);

					xInFile.ProgressStepChanged += FileData_ProgressStepChanged;

					// Destination "C:\in\" with RelativePath "docs\a.txt" gives "C:\in\docs\"; a
					// RelativePath with no directory part adds nothing, so the file lands directly
					// in the destination.
					string sFinalDestination = sDestinationFolder + Path.GetDirectoryName(xInFile.RelativePath);

					CheckDirectoryPath(ref sFinalDestination);

					string sTargetFile = sFinalDestination + xInFile.Name;

					// Both the folder and the file are checked after Path.GetFullPath resolves any
					// ".." segments, so a header such as "..\x" is refused before anything is
					// created.
					if (!IsInsideFolder(sDestinationFolder, sFinalDestination) || !IsInsideFolder(sDestinationFolder, sTargetFile))
					{
						throw new IOException("Received file path is outside of the destination folder.");
					}

					if (!Directory.Exists(sFinalDestination))
                    {
						Directory.CreateDirectory(sFinalDestination);
                    }

					StartedFileTransmission(xInFile);

					using (FileStream fs = File.Create(Path.GetFullPath(sTargetFile)))
					{

						using (BinaryWriter bin = new BinaryWriter(fs))
						{

							int iBuffer = xInFile.Size > 1000000 ? 1000000 : (int)xInFile.Size;

							while (xInFile.TransmissionProgress < xInFile.Size)
							{
								byte[] bytes;
								int iCount;

								if (Encrypt)
								{
									// Each encrypted chunk arrives as its length then ciphertext;
									// only the decrypted length returned by Crypto is written and
									// counted.
									bytes = SimpleNetworking._ReceiveBytes(inStream, ReceiveInt(inStream, iTransferTimeout));

									(int Length, byte[] Data) = Crypto.Decrypt_AES_ToByte(bytes, EncryptionKey);
									int dLength = Length;
									bytes = Data.Take(dLength).ToArray();
									iCount = dLength;
								}
								else
								{
									bytes = new byte[iBuffer];
									// Read may return fewer than iBuffer bytes, so only iCount is
									// written and counted; 0 means the peer closed the stream
									// before Size was reached.
									iCount = inStream.Read(bytes, 0, bytes.Length);
									if (iCount == 0)
									{
										throw new EndOfStreamException();
									}
								}

								bin.Write(bytes, 0, iCount);

								xInFile.AddProcess(iCount);

								// Keeps the next read from asking for more than the bytes left, so
								// bytes of a following frame are not taken into the file.
								if (xInFile.TransmissionProgress + iBuffer > xInFile.Size)
								{
									iBuffer = (int)(xInFile.Size - xInFile.TransmissionProgress);
								}
							}
						}
					}
				}

				Send(xClient, "ok");

				inStream.ReadTimeout = iStreamTimeout;
			}
			catch
			{
				throw;
			}
			finally
			{
				// Raised even when the header could not be read, in which case the argument is
				// null.
				FinishedFileTransmission(xInFile);
				if (xInFile != null)
				{
					xInFile.ProgressStepChanged -= FileData_ProgressStepChanged;
				}

				xClient.ReceiveTimeout = TimeOut;
				xClient.SendTimeout = iSendTimeout;
			}
		}

		private void FileData_ProgressStepChanged(FileDataV2 xFileData, long lBytesStep)
		{
			BytesTransmissioned(lBytesStep);
		}

		/// <summary>
		/// Appending a separator to the base keeps "C:\in" from matching "C:\inbox\file"; the
		/// comparison ignores case.
		/// </summary>
		private static bool IsInsideFolder(string sBaseFolder, string sPath)
		{
			string sFullBase = Path.GetFullPath(sBaseFolder);
			if (!sFullBase.EndsWith(Path.DirectorySeparatorChar.ToString()) && !sFullBase.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				sFullBase += Path.DirectorySeparatorChar;
			}

			return Path.GetFullPath(sPath).StartsWith(sFullBase, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Makes sure sPath ends in a separator so names can be appended by plain concatenation; a
		/// null path throws.
		/// </summary>
		private void CheckDirectoryPath(ref string sPath)
		{
			try
			{
				if(sPath.EndsWith("\\") || sPath.EndsWith("//") || sPath.EndsWith("/"))
                {
					return;
                }

				sPath += Path.DirectorySeparatorChar;

			}
			catch
			{
				throw;
			}
		}
	}
}
