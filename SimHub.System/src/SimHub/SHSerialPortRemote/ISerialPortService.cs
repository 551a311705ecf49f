/*
 * Exposes serial ports to another process as a WCF service. The client calls CreateSerialPort to
 * get a Guid and passes it to every other operation. Those operations mirror the ISerialPort
 * members as Get/Set pairs and plainly named methods. After Subscribe, the one-way
 * ISerialPortCallback operations report incoming data and errors, carrying only the Guid, so the
 * client then calls ReadExisting, ReadLine, ReadByte or Read to fetch the bytes.
 */
using System;
using System.IO.Ports;
using System.ServiceModel;

namespace SimHub.SHSerialPortRemote
{
    /// <summary>
    /// CallbackContract lets the service call back into the client over the same channel;
    /// SessionMode.Allowed lets the binding keep a session but does not require one.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(ISerialPortCallback), SessionMode = SessionMode.Allowed)]
    public interface ISerialPortService
    {
        /// <summary>
        /// The Guid returned here is the value every other operation takes as h.
        /// </summary>
        [OperationContract]
        Guid CreateSerialPort();

        [OperationContract]
        bool GetIsOpen(Guid h);

        [OperationContract]
        void SetReadTimeout(Guid h, int v);

        [OperationContract]
        int GetReadTimeout(Guid h);

        [OperationContract]
        string GetNewLine(Guid h);

        [OperationContract]
        void SetNewLine(Guid h, string v);

        [OperationContract]
        string GetPortName(Guid h);

        [OperationContract]
        void SetPortName(Guid h, string v);

        [OperationContract]
        bool GetDtrEnable(Guid h);

        [OperationContract]
        void SetDtrEnable(Guid h, bool v);

        [OperationContract]
        bool GetRtsEnable(Guid h);

        [OperationContract]
        void SetRtsEnable(Guid h, bool v);

        [OperationContract]
        int GetBaudRate(Guid h);

        [OperationContract]
        void SetBaudRate(Guid h, int v);

        [OperationContract]
        StopBits GetStopBits(Guid h);

        [OperationContract]
        void SetStopBits(Guid h, StopBits v);

        [OperationContract]
        int GetDataBits(Guid h);

        [OperationContract]
        void SetDataBits(Guid h, int v);

        [OperationContract]
        Parity GetParity(Guid h);

        [OperationContract]
        void SetParity(Guid h, Parity v);

        [OperationContract]
        int GetWriteTimeout(Guid h);

        [OperationContract]
        void SetWriteTimeout(Guid h, int v);

        [OperationContract]
        int GetBytesToRead(Guid h);

        [OperationContract]
        int GetReceivedBytesThreshold(Guid h);

        [OperationContract]
        void SetReceivedBytesThreshold(Guid h, int v);

        [OperationContract]
        Handshake GetHandshake(Guid h);

        [OperationContract]
        void SetHandshake(Guid h, Handshake v);

        [OperationContract]
        int GetWriteBufferSize(Guid h);

        [OperationContract]
        void SetWriteBufferSize(Guid h, int v);

        // Methods
        [OperationContract]
        void Close(Guid h);
        /// <summary>
        /// In ISerialPort these chaining methods return the port itself; here they return a Guid,
        /// since only serializable values cross the service boundary, not the port object.
        /// </summary>
        [OperationContract]
        Guid EnableFaultRetry(Guid h);
        [OperationContract]
        void FreePort(Guid h);
        [OperationContract]
        void Open(Guid h);
        [OperationContract]
        Guid PreventFreeing(Guid h);
        [OperationContract]
        Guid SetConnectPriority(Guid h, ConnectPriority p);
        [OperationContract]
        Guid WithUsage(Guid h, string u);

        /// <summary>
        /// The four writes have distinct names because WCF operations in one contract cannot share
        /// a name, unlike the Write overloads of ISerialPort.
        /// </summary>
        [OperationContract]
        void WriteBytes(Guid h, byte[] buffer, int offset, int count);

        [OperationContract]
        void WriteString(Guid h, string text);

        [OperationContract]
        void WriteData(Guid h, byte[] data);

        [OperationContract]
        void WriteLine(Guid h, string text);

        [OperationContract]
        string ReadExisting(Guid h);

        [OperationContract]
        string ReadLine(Guid h);

        [OperationContract]
        int ReadByte(Guid h);

        [OperationContract]
        void DiscardOutBuffer(Guid h);

        [OperationContract]
        void DiscardInBuffer(Guid h);

        [OperationContract]
        void BaseStreamFlush(Guid h);

        [OperationContract]
        void Subscribe(Guid h);

        [OperationContract]
        void Unsubscribe(Guid h);

        [OperationContract]
        string[] GetAllPortNames(Guid h);
        /// <summary>
        /// The byte array goes over the wire both ways, so the data read comes back in it.
        /// </summary>
        [OperationContract]
        int Read(Guid handle, ref byte[] buffer, int offset, int count);
    }

    // -------------------------
    // Callback Interface
    // -------------------------
    public interface ISerialPortCallback
    {
        /// <summary>
        /// One-way: the service does not wait for the client to handle the call, and the client
        /// sends back no reply or fault.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void DataReceived(Guid handle);

        [OperationContract(IsOneWay = true)]
        void ErrorReceived(Guid handle, SerialError error);
    }
}
