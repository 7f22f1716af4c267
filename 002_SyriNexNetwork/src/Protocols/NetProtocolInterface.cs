/*
 * Declares the contracts for the message protocols (V1 and V2) and the file-transfer protocols (V1
 * and V2), which carry typed values and files over TcpClient connections. A message protocol sends
 * a header with a text, number, byte array or object plus a reserved string, and delivers what it
 * reads from its Receive loop through the ReceivedData event. Further events cover transfer byte
 * counts, log text, the end of receiving, unexpected exceptions and the start and finish of each
 * file. Listener file methods take an already connected TcpClient, while Connector methods take a
 * remote IPEndPoint. The file-protocol interfaces describe a narrower channel: plain strings read
 * with a timeout, file metadata, and single-file send and receive.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SyriNex.Network.Protocols
{
    /// <summary>
    /// V1 hands the payload type to ReceivedData as a Type object, and moves several files in one
    /// call as in-memory (name, bytes) pairs through SendFiles and ReceiveFiles on the existing
    /// connection.
    /// </summary>
    public interface INetProtocolV1
    {
        int Version { get; }

        bool Running { get; set; }
        bool Encrypt { get; set; }
        /// <summary>
        /// Write-only, so callers can supply the key but cannot read it back through the interface.
        /// </summary>
        byte[] EncryptionKey { set; }

        event Action<string, object, string, Type> ReceivedData;
        event Action<long> DataTransfer;
        event Action<string> Log;
        event Action StoppedReceiving;
        event Action<Exception> UnexpectedExceptions;
        event Action<FileDataV1> StartedFileTransmission;
        event Action<FileDataV1> FinishedFileTransmission;

        void Send(TcpClient xClient, string sHeader, string sText, string sReserved);
        void Send(TcpClient xClient, string sHeader, long lAmount, string sReserved);
        void Send(TcpClient xClient, string sHeader, byte[] acBytes, string sReserved);
        void Send(TcpClient xClient, string sHeader, object Data, Type Type, string sReserved);
        Task SendFileListener(TcpClient xClient, string sFilePath, string sRelativePath, string sReserved);
        Task SendFileConnector(IPEndPoint xRemoteAddress, string sFilePath, string sRelativePath, string sReserved);
        Task ReceiveFileNewConnectionListener(TcpClient xClient, string sDirectory, string sFileName, string sReserved);
        Task ReceiveFileNewConnectionConnector(IPEndPoint xRemoteAddress, string sDirectory, string sFileName, string sReserved);
        void ReceiveFileCurrentConnection(TcpClient xClient, string sDirectory, string sFileName, string sReserved);
        void SendFiles(TcpClient xClient, (string, byte[])[] ascxFiles, string sReserved);
        void ReceiveFiles(TcpClient xClient, string sDirectory);
        void Receive(TcpClient xClient, int iTimeout = 90);
    }
    /// <summary>
    /// V2 passes the payload type as a string tag in ReceivedData's last argument, adds a Send
    /// overload that takes that tag directly, and replaces the in-memory multi-file calls with
    /// Connector and Listener transfers over a separate connection.
    /// </summary>
    public interface INetProtocolV2
    {
        int Version { get; }

        bool Running { get; set; }
        bool Encrypt { get; set; }
        byte[] EncryptionKey { set; }

        /// <summary>
        /// In NetProtocolV2_0 the arguments are the header name, the data, the reserved string and
        /// the type tag, such as "long".
        /// </summary>
        event Action<string, object, string, string> ReceivedData;
        event Action<long> DataTransfer;
        event Action<string> Log;
        event Action StoppedReceiving;
        event Action<Exception> UnexpectedExceptions;
        event Action<FileDataV2> StartedFileTransmission;
        event Action<FileDataV2> FinishedFileTransmission;

        void Send(TcpClient xClient, string sHeader, string sText, string sReserved);
        void Send(TcpClient xClient, string sHeader, long lAmount, string sReserved);
        void Send(TcpClient xClient, string sHeader, byte[] acBytes, string sReserved);
        void Send(TcpClient xClient, string sHeader, object Data, string sType, string sReserved);
        void Send(TcpClient xClient, string sHeader, object Data, Type xType, string sReserved);
        Task SendFileListener(TcpClient xClient, string sFilePath, string sRelativePath, string sReserved);
        Task SendFileConnector(IPEndPoint xRemoteAddress, string sFilePath, string sRelativePath, string sReserved);
        Task ReceiveFileNewConnectionListener(TcpClient xClient, string sDirectory, string sFileName, string sReserved);
        Task ReceiveFileNewConnectionConnector(IPEndPoint xRemoteAddress, string sDirectory, string sFileName, string sReserved);
        void ReceiveFileCurrentConnection(TcpClient xClient, string sDirectory, string sFileName, string sReserved);
        Task SendFilesConnector(IPEndPoint xRemoteAddress, string[] asFilePaths, string[] asRelativePaths, string sReserved);
        /// <summary>
        /// Both SendFilesListener overloads pair each source with the relative path at the same
        /// index; one reads files by path, the other reads already open streams.
        /// </summary>
        Task SendFilesListener(TcpClient xClient, string[] asFilePaths, string[] asRelativePaths, string sReserved);
        Task SendFilesListener(TcpClient xClient, Stream[] axFileStreams, string[] asRelativePaths, string sReserved);
        Task ReceiveFilesConnector(IPEndPoint xRemoteAddress, string sDirectory);
        /// <summary>
        /// Defaults to 90; NetProtocolV2_0 treats it as seconds without a complete frame, and 0 or
        /// less means no limit.
        /// </summary>
        void Receive(TcpClient xClient, int iTimeout = 90);
    }
    /// <summary>
    /// The two file-protocol interfaces match member for member and differ only in the metadata
    /// type, FileDataV1 versus FileDataV2.
    /// </summary>
    public interface INetFileProtocolV1
    {
        event Action<string> Log;
        event Action<FileDataV1> StartedFileTransmission;
        event Action<FileDataV1> FinishedFileTransmission;

        void Send(TcpClient xClient, string sText);
        void Send(TcpClient xClient, FileDataV1 xFileData);
        /// <summary>
        /// Waits at most iTimeout for the next string sent by the peer's Send(TcpClient, string).
        /// </summary>
        string Receive(TcpClient xClient, int iTimeout);
        void SendFile(TcpClient xClient, FileDataV1 xFileData, string sFilePath);
        void ReceiveFile(TcpClient xClient, string sDestinationFolder);
    }
    public interface INetFileProtocolV2
    {
        event Action<string> Log;
        event Action<FileDataV2> StartedFileTransmission;
        event Action<FileDataV2> FinishedFileTransmission;

        void Send(TcpClient xClient, string sText);
        void Send(TcpClient xClient, FileDataV2 xFileData);
        string Receive(TcpClient xClient, int iTimeout);
        void SendFile(TcpClient xClient, FileDataV2 xFileData, string sFilePath);
        void ReceiveFile(TcpClient xClient, string sDestinationFolder);
    }
}
