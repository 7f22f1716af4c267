using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SyriNex.Network
{
    /// <summary>
    /// Ermöglicht das Versenden von Daten mit vorangestellter Länge, um Datenverlust zu vermeiden.
    /// </summary>
    public static class SimpleNetworking
    {
        #region _Send Ints and Exceptions

        /// <summary>
        /// Sendet die angegebene Zahl an den Empfänger.
        /// </summary>
        /// <param name="xNetworkWriter"></param>
        /// <param name="iAmount"></param>
        public static void Send(NetworkStream xNetworkWriter, int iAmount)
        {
            try
            {
                lock (xNetworkWriter)
                {
                    // Zahl in Bytes wandeln.
                    byte[] acAmount = BitConverter.GetBytes(iAmount);
                    xNetworkWriter.Write(acAmount, 0, 4);
                    xNetworkWriter.Flush();
                }
            }
            catch { throw; }
        }
        /// <summary>
        /// Sendet den angegebenen Text in einer Form, welche der Client direkt ohne Konvertierung wiederverwenden kann.
        /// </summary>
        /// <param name="xNetworkWriter"></param>
        /// <param name="sText"></param>
        public static void Send(NetworkStream xNetworkWriter, string sText)
        {
            try
            {
                if (sText.Length == 0) { xNetworkWriter.Write(BitConverter.GetBytes(0), 0, 4); xNetworkWriter.Flush(); return; }//Nur die Länge 0 senden.
                // String in GetBytes verwandeln.
                byte[] acMessage = Encoding.UTF8.GetBytes(sText);
                // GetBytes in länge konvertieren.
                byte[] acSize = BitConverter.GetBytes(acMessage.Length);
                // Zuerst die GetBytes-Länge übertragen
                xNetworkWriter.Write(acSize, 0, 4);
                // Jetzt gleich die Daten selbst.
                xNetworkWriter.Write(acMessage, 0, acMessage.Length);
                xNetworkWriter.Flush();
            }
            catch { throw; }
        }
        /// <summary>
        /// Sendet die angegebene Zahl an den Empfänger.
        /// </summary>
        /// <param name="xSocket"></param>
        /// <param name="lAmount"></param>
        public static void Send(Socket xSocket, long lAmount)
        {
            try
            {
                lock (xSocket)
                {
                    // Zahl in Bytes wandeln.
                    byte[] acAmount = BitConverter.GetBytes(lAmount);
                    xSocket.Send(BitConverter.GetBytes(8));
                    xSocket.Send(acAmount);
                }
            }
            catch { throw; }
        }
        /// <summary>
        /// Sendet die angegebenen Bytes mit vorangestellter Länge.
        /// </summary>
        /// <param name="xSocket"></param>
        /// <param name="acBytes"></param>
        public static void Send(Socket xSocket, byte[] acBytes)
        {
            try
            {
                if (acBytes.Length == 0) { xSocket.Send(BitConverter.GetBytes(0)); return; }//Nur die Länge 0 senden.
                // GetBytes in länge konvertieren.
                byte[] acSize = BitConverter.GetBytes(acBytes.Length);
                // Zuerst die GetBytes-Länge übertragen
                xSocket.Send(acSize);
                // Jetzt gleich die Daten selbst.
                xSocket.Send(acBytes);
            }
            catch { throw; }
        }
        #endregion
        #region _Receive Ints and exceptions
        /// <summary>
        /// Empfängt einen Text. Bei einer Zeitüberschreitung wird ein leerer Text geliefert.
        /// </summary>
        /// <param name="xNetworkReader"></param>
        /// <param name="bCanTimeOut"></param>
        /// <param name="iTimeoutTime"></param>
        /// <returns></returns>
        public static string ReceiveString(NetworkStream xNetworkReader, bool bCanTimeOut, int iTimeoutTime = int.MaxValue)
        {
            try
            {
                lock (xNetworkReader)
                {
                    int timeOutLastSetting = 0; // var for the ending message.
                    if (bCanTimeOut)
                    {
                        // Save the current timeout value and set a new one.
                        timeOutLastSetting = xNetworkReader.ReadTimeout;
                        xNetworkReader.ReadTimeout = iTimeoutTime;
                    }
                    try
                    {
                        int iCurrentLength = BitConverter.ToInt32(_ReceiveBytes(xNetworkReader, 4), 0); // Empfange die Länge des Textes
                        if (iCurrentLength == 0)
                        {
                            if (bCanTimeOut)
                                xNetworkReader.ReadTimeout = timeOutLastSetting; // Reset the timeout value.
                            return "";
                        }
                        // Create a buffer.
                        byte[] _acBuffer = _ReceiveBytes(xNetworkReader, iCurrentLength);
                        if (bCanTimeOut)
                            xNetworkReader.ReadTimeout = timeOutLastSetting; // Reset the timeout value.
                        // Cast the data to a string.
                        return Encoding.UTF8.GetString(_acBuffer, 0, iCurrentLength);
                    }
                    finally
                    {
                        if (bCanTimeOut)
                            xNetworkReader.ReadTimeout = timeOutLastSetting; // Reset the timeout value.
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.InnerException is SocketException && (ex.InnerException as SocketException).SocketErrorCode == SocketError.TimedOut) return "";
                throw;
            }
        }
        /// <summary>
        /// Empfängt eine Zahl vom Typ Int.
        /// </summary>
        /// <param name="xNetworkReader"></param>
        /// <returns></returns>
        public static int ReceiveInt(NetworkStream xNetworkReader)
        {
            try
            {
                lock (xNetworkReader)
                {
                    // Set a brief timeout.
                    int timeOutLastSetting = xNetworkReader.ReadTimeout;
                    xNetworkReader.ReadTimeout = 10000;
                    // Create an int buffer.
                    byte[] _acBuffer = _ReceiveBytes(xNetworkReader, 4);
                    // Reset the timeout.
                    xNetworkReader.ReadTimeout = timeOutLastSetting;
                    return BitConverter.ToInt32(_acBuffer, 0);
                }
            }
            catch { throw; }
        }
        /// <summary>
        /// Empfängt eine Zahl vom Typ Long.
        /// </summary>
        /// <param name="xNetworkReader"></param>
        /// <returns></returns>
        public static long ReceiveLong(NetworkStream xNetworkReader)
        {
            try
            {
                lock (xNetworkReader)
                {
                    // Set a brief timeout.
                    int timeOutLastSetting = xNetworkReader.ReadTimeout;
                    xNetworkReader.ReadTimeout = 10000;
                    // Create a buffer for the length prefix and the long.
                    byte[] _acBuffer = _ReceiveBytes(xNetworkReader, 12);
                    // Reset the timeout.
                    xNetworkReader.ReadTimeout = timeOutLastSetting;
                    return BitConverter.ToInt64(_acBuffer, 4); ;
                }
            }
            catch { throw; }
        }
        /// <summary>
        /// Empfängt Daten als Bytes.
        /// </summary>
        /// <param name="xNetworkReader"></param>
        /// <param name="bCanTimeOut"></param>
        /// <param name="iTimeoutTime"></param>
        /// <returns></returns>
        public static byte[] ReceiveBytes(NetworkStream xNetworkReader, bool bCanTimeOut = false, int iTimeoutTime = int.MaxValue)
        {
            try
            {
                lock (xNetworkReader)
                {
                    int timeOutLastSetting = 0; // var for the ending message.
                    if (bCanTimeOut)
                    {
                        // Save the current timeout value and set a new one.
                        timeOutLastSetting = xNetworkReader.ReadTimeout;
                        xNetworkReader.ReadTimeout = iTimeoutTime;
                    }
                    int iCurrentLength = BitConverter.ToInt32(_ReceiveBytes(xNetworkReader, 4), 0); // Empfange die Länge der Daten
                    if (iCurrentLength == 0)
                    {
                        if (bCanTimeOut)
                            xNetworkReader.ReadTimeout = timeOutLastSetting; // Reset the timeout value.
                        return new byte[0];
                    }
                    // Create a buffer.
                    byte[] _acBuffer = _ReceiveBytes(xNetworkReader, iCurrentLength);
                    if (bCanTimeOut)
                        xNetworkReader.ReadTimeout = timeOutLastSetting; // Reset the timeout value.
                    return _acBuffer;
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Wird eine bestimmte Anzahl an byte empfangen.
        /// </summary>
        /// <param name="xNetworkReader"></param>
        /// <param name="iLength"></param>
        /// <returns></returns>
        internal static byte[] _ReceiveBytes(NetworkStream xNetworkReader, int iLength)
        {
            try
            {
                if (iLength < 0)
                    throw new InvalidDataException("The received length is negative.");
                // Read in blocks so that memory only grows with the data actually received.
                const int iChunkSize = 81920;
                byte[] _acChunk = new byte[Math.Min(iLength, iChunkSize)];
                using MemoryStream xBuffer = new MemoryStream(Math.Min(iLength, iChunkSize));
                // Read only as long as iLength.
                int iReadedChars = 0;
                // Lese die Daten aus.
                while (iReadedChars != iLength)
                {
                    int iRead = xNetworkReader.Read(_acChunk, 0, Math.Min(_acChunk.Length, iLength - iReadedChars));
                    if (iRead == 0)
                        throw new EndOfStreamException("The connection was closed before all data was received.");
                    xBuffer.Write(_acChunk, 0, iRead);
                    iReadedChars += iRead;
                }
                return xBuffer.ToArray();
            }
            catch { throw; }
        }

        #endregion
    }
}
