/*
 * Sends and receives length-prefixed messages and whole files over a TcpClient's NetworkStream.
 * Every text message is UTF-16 bytes preceded by a 4-byte BitConverter length. A file transfer
 * sends a JSON FileDataV1 header in that framing, then the file bytes in chunks of at most
 * 1,000,000, and then waits for the receiver's reply. ReceiveFile mirrors this: it reads the
 * header, writes the chunks to a file under the destination folder, then answers "ok". When
 * Encrypt is set, both sides need the same EncryptionKey, because each chunk is AES-encrypted and
 * sent with its own length; FileDataV1 progress is relayed through BytesTransmissioned.
 */
using SyriNex.Core.Cryptography;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace SyriNex.Network.Protocols
{
    public sealed class NetFileProtocolV1_0 : INetFileProtocolV1
    {

        /// <summary>
        /// The events start with empty handlers, so Invoke can be called without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event Action<string> Log = Info => { return; };
        public event Action<FileDataV1> StartedFileTransmission = x => { return; };
        public event Action<FileDataV1> FinishedFileTransmission = x => { return; };
        public event Action<long> BytesTransmissioned = x => { return; };

        /// <summary>
        /// Both ends of a transfer must agree on Encrypt because it changes the byte layout:
        /// encrypted chunks carry a 4-byte length before each chunk, and plain chunks do not.
        /// </summary>
        public bool Encrypt { get; set; }
        /// <summary>
        /// Can only be set from outside; SendFile and ReceiveFile read it for the AES call on each
        /// chunk.
        /// </summary>
        public byte[] EncryptionKey { private get; set; }

        /// <summary>
        /// General settings for the json parser
        /// </summary>
        JsonSerializerSettings m_xJsonSettings = new JsonSerializerSettings()
        {
            NullValueHandling = NullValueHandling.Include,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            Formatting = Formatting.None,
            StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
        };

        /// <summary>
        /// Frames the text as a 4-byte length in the machine's byte order, followed by the UTF-16LE
        /// bytes. For example, "ok" goes out as the length 4 and then 4 bytes. Receive reads
        /// exactly this layout.
        /// </summary>
        public void Send(TcpClient xClient, string sText)
        {
            try
            {
                //Get data
                var xData = System.Text.Encoding.Unicode.GetBytes(sText);
                var xLength = BitConverter.GetBytes(xData.Length);
                var xStream = xClient.GetStream();
                // Locking the stream keeps the prefix and the payload adjacent when other threads
                // write under the same lock object.
                lock (xStream)
                {
                    //Sending the data
                    xStream.Write(xLength, 0, xLength.Length);
                    xStream.Write(xData, 0, xData.Length);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Serializes the header to JSON with m_xJsonSettings and writes it in the same framing as
        /// the text overload; ReceiveFile deserializes it with the same settings.
        /// </summary>
        public void Send(TcpClient xClient, FileDataV1 xFileData)
        {
            try
            {
                //Get data
                var xText = JsonConvert.SerializeObject(xFileData, m_xJsonSettings);
                var xData = System.Text.Encoding.Unicode.GetBytes(xText);
                var xLength = BitConverter.GetBytes(xData.Length);

                var xStream = xClient.GetStream();
                lock (xStream)
                {
                    //Sending the data
                    xStream.Write(xLength, 0, xLength.Length);
                    xStream.Write(xData, 0, xData.Length);
                    xStream.Flush();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Writes a bare 4-byte integer with no framing. SendFile uses it to announce each
        /// encrypted chunk's length, and ReceiveInt reads it back.
        /// </summary>
        public static void Send(NetworkStream xNetworkWriter, int iAmount)
        {
            try
            {
                lock (xNetworkWriter)
                {
                    var xLength = BitConverter.GetBytes(iAmount);
                    xNetworkWriter.Write(xLength, 0, 4);
                    xNetworkWriter.Flush();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The FileStream opened here is disposed by the other overload when the transfer ends or
        /// fails.
        /// </summary>
        public void SendFile(TcpClient xClient, FileDataV1 xFileData, string sFilePath)
            => SendFile(xClient, xFileData, new FileStream(sFilePath, FileMode.Open, FileAccess.Read));

        /// <summary>
        /// Each call subscribes to progress, raises StartedFileTransmission, sets both timeouts to
        /// 60 s, sends the header, streams the chunks, then blocks in Receive until the receiver
        /// replies. The finally block restores the caller's timeouts and raises
        /// FinishedFileTransmission whether or not the transfer succeeded.
        /// </summary>
        public void SendFile(TcpClient xClient, FileDataV1 xFileData, Stream xSource)
        {
            // Saved so the finally block can put the client's own timeouts back after the
            // transfer.
            var iRecTimeout = xClient.ReceiveTimeout;
            var iSendTimeout = xClient.SendTimeout;
            var iTimeout = 60_000; //60sec

            Stream xFile;
            BinaryReader xReader;

            try
            {
                xFileData.ProgressStepChanged += FileData_ProgressStepChanged;

                StartedFileTransmission.Invoke(xFileData);

                //Set timeouts
                xClient.ReceiveTimeout = iTimeout;
                xClient.SendTimeout = iTimeout;

                //Send file header
                Send(xClient, xFileData);

                //Getting the client 
                var xNetworkStream = xClient.GetStream();

                // A chunk is at most 1,000,000 bytes, so a 300,000-byte file goes out as a single
                // 300,000-byte chunk. A 0-byte file gives a zero buffer, and the loop body is
                // skipped whenever progress is not below Size.
                int iBufferSize = xFileData.Size > 1_000_000 ? 1_000_000 : (int)xFileData.Size;


                xFile = xSource;
                xReader = new BinaryReader(xFile);
                try
                {
                    // The lock spans the whole chunk loop and the reply read, so no other message
                    // written under this lock can land between chunks.
                    lock (xNetworkStream)
                    {
                        //Sending the file
                        while (xFileData.TransmissionProgress < xFileData.Size)
                        {
                            var acData = new byte[iBufferSize];

                            // ReadExactly throws EndOfStreamException if the source holds fewer
                            // bytes than the header's Size promised.
                            xReader.BaseStream.ReadExactly(acData, 0, acData.Length);

                            //Send the data

                            if (Encrypt)
                            {
                                // The ciphertext length differs from the chunk length, so it is
                                // sent first; this tells the receiver how many bytes to read
                                // before decrypting.
                                acData = Crypto.Encrypt_AES_FromByte(acData, EncryptionKey);
                                Send(xNetworkStream, acData.Length);
                            }

                            xNetworkStream.Write(acData, 0, acData.Length);

                            //Add data to current progress
                            xFileData.AddProcess(iBufferSize);

                            //Check if next port exceeds file limits
                            if (xFileData.TransmissionProgress + iBufferSize > xFileData.Size)
                            {
                                // Shrinks the final chunk to what remains. With Size 2,500,000 and
                                // progress 2,000,000, the sum 2,000,000 + 1,000,000 exceeds Size,
                                // so the buffer becomes 500,000.
                                iBufferSize = (int)(xFileData.Size - xFileData.TransmissionProgress);
                            }
                        }
                        xNetworkStream.Flush();
                        // Blocks for up to 60 s for the framed reply that ReceiveFile sends after
                        // writing all bytes; a timeout surfaces as an exception from the read.
                        Receive(xClient, 60_000);
                    }
                }
                finally
                {
                    // This closes the source stream even when the caller passed it in.
                    xReader?.Dispose();
                    xFile?.Dispose();
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Runs on failure too, so subscribers see the FileDataV1 with whatever progress it
                // had reached.
                FinishedFileTransmission.Invoke(xFileData);
                xFileData.ProgressStepChanged -= FileData_ProgressStepChanged;

                //Reset timeouts
                xClient.ReceiveTimeout = iRecTimeout;
                xClient.SendTimeout = iSendTimeout;
            }
        }

        /// <summary>
        /// Reads one message framed by Send(TcpClient, string): a 4-byte length, then that many
        /// bytes through SimpleNetworking._ReceiveBytes, decoded as UTF-16LE. The stream's
        /// ReadTimeout is set to iTimeout for the read and set back to its prior value once the
        /// bytes are in.
        /// </summary>
        public string Receive(TcpClient xClient, int iTimeout = 10_000)
        {
            try
            {
                //Getting the length header first
                byte[] acReader_NumberByte = new byte[4];
                byte[] acData;
                int iDataLength;

                NetworkStream xNetworkReader = xClient.GetStream();
                var iReadTimeout = xNetworkReader.ReadTimeout;
                xNetworkReader.ReadTimeout = iTimeout;

                //Reading the data
                lock (xNetworkReader)
                {
                    // ReadExactly blocks until all four prefix bytes arrive, so a length split
                    // across TCP segments is still read whole.
                    xNetworkReader.ReadExactly(acReader_NumberByte, 0, 4);
                    iDataLength = BitConverter.ToInt32(acReader_NumberByte, 0);
                    acData = SimpleNetworking._ReceiveBytes(xNetworkReader, iDataLength);
                }

                xNetworkReader.ReadTimeout = iReadTimeout;

                //Combining the data
                return System.Text.Encoding.Unicode.GetString(acData);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads back what the static Send(NetworkStream, int) writes: exactly four bytes within
        /// iTimeout, converted with BitConverter, so both ends need the same byte order.
        /// </summary>
        public static int ReceiveInt(NetworkStream xNetworkReader, int iTimeout = 10_000)
        {
            try
            {
                lock (xNetworkReader)
                {
                    //Getting the length header first
                    byte[] acReader_NumberByte = new byte[4];

                    var iReadTimeout = xNetworkReader.ReadTimeout;
                    xNetworkReader.ReadTimeout = iTimeout;


                    xNetworkReader.ReadExactly(acReader_NumberByte, 0, 4);

                    xNetworkReader.ReadTimeout = iReadTimeout;
                    //Combining the data
                    return BitConverter.ToInt32(acReader_NumberByte, 0);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs the receiving half of SendFile: the header, the chunk loop, then an "ok" reply that
        /// releases the sender's waiting Receive. The destination folder is created if it is
        /// missing, and the timeouts are set to 60 s and restored in the finally block.
        /// </summary>
        public void ReceiveFile(TcpClient xClient, string sDestinationFolder)
        {
            FileDataV1 xFileData = null;

            int iRecTimeOut = xClient.ReceiveTimeout;
            int iSendTimeOut = xClient.SendTimeout;
            // Replaced by the stream's current ReadTimeout before it is used; the 5,000 only
            // remains if that assignment is never reached.
            int iOwnTimeout = 5_000;
            int iTimeout = 60_000; //60 sec
            try
            {
                byte[] acFileHeaderLengthData = new byte[4];

                //Check Path
                CheckDirectoryPath(ref sDestinationFolder);

                if (!Directory.Exists(sDestinationFolder))
                {
                    Directory.CreateDirectory(sDestinationFolder);
                }

                //Set timeouts
                xClient.ReceiveTimeout = iTimeout;
                xClient.SendTimeout = iTimeout;

                //Reading the data
                NetworkStream xNetworkStream = xClient.GetStream();
                iOwnTimeout = xNetworkStream.ReadTimeout;
                xNetworkStream.ReadTimeout = iTimeout;
                lock (xNetworkStream)
                {
                    //Getting the file header
                    xNetworkStream.ReadExactly(acFileHeaderLengthData, 0, 4);
                    int iFileHeaderLength = BitConverter.ToInt32(acFileHeaderLengthData, 0);
                    var acFileHeaderBytes = SimpleNetworking._ReceiveBytes(xNetworkStream, iFileHeaderLength);

                    //Parse the file header and get information abo the file and folders that should be send
                    xFileData = JsonConvert.DeserializeObject<FileDataV1>(System.Text.Encoding.Unicode.GetString(acFileHeaderBytes), m_xJsonSettings);
                    xFileData.ProgressStepChanged += FileData_ProgressStepChanged;

                    StartedFileTransmission.Invoke(xFileData);

                    //Create Local File

                    string sBaseFolder = Path.GetFullPath(sDestinationFolder);
                    // GetFullPath resolves ".." segments, so a header name such as "../x.txt"
                    // gives a path outside sBaseFolder, which IsInsideFolder rejects.
                    string sTargetPath = Path.GetFullPath(sDestinationFolder + xFileData.Name);
                    if (!IsInsideFolder(sBaseFolder, sTargetPath))
                        throw new IOException("The file name points outside of the destination folder.");

                    // File.Create overwrites any existing file with the same name.
                    using (FileStream xFile = File.Create(sTargetPath))
                    using (BinaryWriter xWriter = new BinaryWriter(xFile))
                    {
                        //Preparing the buffer size
                        int iBufferSize = xFileData.Size > 1_000_000 ? 1_000_000 : (int)xFileData.Size;

                        //Writing the file data
                        while (xFileData.TransmissionProgress < xFileData.Size)
                        {
                            byte[] acData;
                            int iCurrentRead;
                            if (Encrypt)
                            {

                                // Reads the 4-byte ciphertext length written by
                                // Send(NetworkStream, int), then exactly that many bytes.
                                acData = SimpleNetworking._ReceiveBytes(xNetworkStream, ReceiveInt(xNetworkStream, iTimeout));

                                // Progress advances by the plaintext chunk size the sender used,
                                // not by the ciphertext length.
                                iCurrentRead = iBufferSize;

                                var (xBytesRead, xDecryptedData) = SyriNex.Core.Cryptography.Crypto.Decrypt_AES_ToByte(acData, EncryptionKey);
                                // Decryption returns a buffer and the count of valid bytes, and
                                // only that prefix is kept.
                                acData = xDecryptedData.Take(xBytesRead).ToArray();
                            }
                            else
                            {
                                acData = new byte[iBufferSize];
                                // A single Read may return fewer bytes than requested, so progress
                                // advances by the count actually read. A return of 0 means the
                                // peer closed the stream before Size bytes arrived.
                                iCurrentRead = xNetworkStream.Read(acData, 0, acData.Length);
                                if (iCurrentRead == 0)
                                    throw new EndOfStreamException();
                            }

                            //Write the data
                            xWriter.Write(acData, 0, Encrypt ? acData.Length : iCurrentRead);

                            //Add data to current progress
                            xFileData.AddProcess(iCurrentRead);

                            //Check if next port exceeds file limits
                            if (xFileData.TransmissionProgress + iBufferSize > xFileData.Size)
                            {
                                // Shrinks the last read so it never asks for bytes past Size,
                                // which could belong to the next message on the stream.
                                iBufferSize = (int)(xFileData.Size - xFileData.TransmissionProgress);
                            }
                        }
                    }
                }
                //Send ok, if everything went well
                Send(xClient, "ok");
                // Restores the ReadTimeout captured before the transfer.
                xNetworkStream.ReadTimeout = iOwnTimeout;
                return;
            }
            catch
            {
                throw;
            }
            finally
            {
                // xFileData is still null if the header was never parsed, so subscribers can
                // receive null here.
                FinishedFileTransmission.Invoke(xFileData);
                if (xFileData != null)
                    xFileData.ProgressStepChanged -= FileData_ProgressStepChanged;

                //Reset timeouts
                xClient.ReceiveTimeout = iRecTimeOut;
                xClient.SendTimeout = iSendTimeOut;
            }
        }

        #region Private methods

        /// <summary>
        /// Forwards FileDataV1 progress steps to BytesTransmissioned; it is subscribed only for the
        /// length of one transfer.
        /// </summary>
        private void FileData_ProgressStepChanged(FileDataV1 xFileData, long lBytesStep)
        {
            BytesTransmissioned.Invoke(lBytesStep);
        }

        /// <summary>
        /// Requires sFullPath to start with the folder plus a separator, ignoring case, and to be
        /// strictly longer. For the folder "C:\Data", "C:\Data\a.txt" passes. "C:\Data2\a.txt"
        /// fails because the separator is appended before comparing, and "C:\Data\" itself fails
        /// the length test.
        /// </summary>
        private static bool IsInsideFolder(string sFullFolder, string sFullPath)
        {
            if (!sFullFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) && !sFullFolder.EndsWith(Path.AltDirectorySeparatorChar.ToString()) && !sFullFolder.EndsWith(@"\"))
                sFullFolder += Path.DirectorySeparatorChar;

            return sFullPath.Length > sFullFolder.Length && sFullPath.StartsWith(sFullFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Leaves paths that end in "\" or "/" unchanged and otherwise appends
        /// Path.DirectorySeparatorChar, so "out" becomes "out/" on Linux or "out\" on Windows.
        /// </summary>
        private void CheckDirectoryPath(ref string sPath)
        {
            try
            {
                if (sPath.EndsWith(@"\") || sPath.EndsWith(@"//") || sPath.EndsWith(@"/"))
                {
                    return;
                }
                //Does not end with a delimiter
                sPath += Path.DirectorySeparatorChar;
                return;
            }
            catch
            {
                throw;
            }
        }

        #endregion
    }
}
