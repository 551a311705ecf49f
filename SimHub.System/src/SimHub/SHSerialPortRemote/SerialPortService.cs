/*
 * WCF service that exposes one serial port per client session. Each session gets its own instance,
 * which handles one call at a time. CreateSerialPort must be called first because it creates the
 * SHSerialPort and captures the operation context that the other operations rely on. The Guid
 * argument of the remaining operations is never consulted, so each acts on this session's single
 * port. Port data and error events are forwarded as callbacks to the clients registered through
 * Subscribe, and closing or faulting the session channel closes and disposes the port.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.ServiceModel;

namespace SimHub.SHSerialPortRemote
{
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerSession,
        ConcurrencyMode = ConcurrencyMode.Single,
        IncludeExceptionDetailInFaults = true
    )]
    public class SerialPortService : ISerialPortService
    {
        #region Service Context objects
        /// <summary>
        /// Callback channels to notify. Since the instance is per session, the list holds only
        /// callbacks registered in this session.
        /// </summary>
        List<ISerialPortCallback> subs = new List<ISerialPortCallback>();
        string SessionId => _ctx.SessionId;
        /// <summary>
        /// Reads OperationContext.Current, so it is valid only while a service operation is
        /// running, not from inside port events.
        /// </summary>
        ISerialPortCallback Callback => OperationContext.Current.GetCallbackChannel<ISerialPortCallback>();
        OperationContext _ctx = null!;
        IContextChannel Channel => _ctx.Channel;

        SHSerialPort sp = null!;
        #endregion

        #region Service Operation methods

        /// <summary>
        /// The returned handle is carried in every callback so the client can match events to its
        /// port. The port starts with the name COM1 until SetPortName changes it.
        /// </summary>
        public Guid CreateSerialPort()
        {
            Guid handle = Guid.NewGuid();
            
            sp = new SHSerialPort("COM1");            // create SHSerialPort
            _ctx = OperationContext.Current;          // store operation context

            sp.DataReceived += (s, e) => // route received data to all subscribers
            {
                // Iterates a snapshot of the list. A failing callback is swallowed so one broken
                // subscriber doesn't stop the others or throw into the port's event handler.
                foreach (var c in subs.ToArray())
                {
                    try { c.DataReceived(handle); } catch { }
                }
            };
            sp.ErrorReceived += (s, e) =>
            {
                foreach (var c in subs.ToArray())
                {
                    try { c.ErrorReceived(handle, e.EventType); } catch { }
                }
            };

            // Closed and Faulted both lead to CleanupSession, so the port is released whether the
            // client disconnects cleanly or the connection drops.
            Channel.Closed += (_, __) => CleanupSession();  // detect cancelation
            Channel.Faulted += (_, __) => CleanupSession(); // detect cancelation
            return handle;           
        }

        public bool GetIsOpen(Guid h) => sp.IsOpen;
        public int GetReadTimeout(Guid h) => sp.ReadTimeout;
        public void SetReadTimeout(Guid h, int v) => sp.ReadTimeout = v;
        public string GetNewLine(Guid h) => sp.NewLine;
        public void SetNewLine(Guid h, string v) => sp.NewLine = v;

        public string GetPortName(Guid h) => sp.PortName;
        public void SetPortName(Guid h, string v) => sp.PortName = v;

        public bool GetDtrEnable(Guid h) => sp.DtrEnable;
        public void SetDtrEnable(Guid h, bool v) => sp.DtrEnable = v;

        public bool GetRtsEnable(Guid h) => sp.RtsEnable;
        public void SetRtsEnable(Guid h, bool v) => sp.RtsEnable = v;

        public int GetBaudRate(Guid h) => sp.BaudRate;
        public void SetBaudRate(Guid h, int v) => sp.BaudRate = v;

        public StopBits GetStopBits(Guid h) => sp.StopBits;
        public void SetStopBits(Guid h, StopBits v) => sp.StopBits = v;

        public int GetDataBits(Guid h) => sp.DataBits;
        public void SetDataBits(Guid h, int v) => sp.DataBits = v;

        public Parity GetParity(Guid h) => sp.Parity;
        public void SetParity(Guid h, Parity v) => sp.Parity = v;

        public int GetWriteTimeout(Guid h) => sp.WriteTimeout;
        public int GetBytesToRead(Guid h) => sp.BytesToRead;
        public void SetWriteTimeout(Guid h, int v) => sp.WriteTimeout = v;
        public int GetReceivedBytesThreshold(Guid h) => sp.ReceivedBytesThreshold;
        public void SetReceivedBytesThreshold(Guid h, int v) => sp.ReceivedBytesThreshold = v;
        public Handshake GetHandshake(Guid h) => sp.Handshake;
        public void SetHandshake(Guid h, Handshake v) => sp.Handshake = v;
        public int GetWriteBufferSize(Guid h) => sp.WriteBufferSize;
        public void SetWriteBufferSize(Guid h, int v) => sp.WriteBufferSize = v;

        public string[] GetAllPortNames(Guid h) => sp.GetAllPortNames();
        public void Open(Guid h) => sp.Open();
        public void Close(Guid h) => sp.Close();

        /// <summary>
        /// These four operations only echo the handle back and leave the port untouched.
        /// </summary>
        public Guid EnableFaultRetry(Guid h) => h;
        public void FreePort(Guid h) => sp.FreePort();
        public Guid PreventFreeing(Guid h) => h;
        public Guid SetConnectPriority(Guid h, ConnectPriority p) => h;
        public Guid WithUsage(Guid h, string u) => h;

        public void WriteBytes(Guid h, byte[] buf, int off, int cnt) => sp.Write(buf, off, cnt);
        public void WriteString(Guid h, string text) => sp.Write(text);
        public void WriteData(Guid h, byte[] data) => sp.Write(data);
        public void WriteLine(Guid h, string text) => sp.WriteLine(text);

        public string ReadExisting(Guid h) => sp.ReadExisting();
        public string ReadLine(Guid h) => sp.ReadLine();
        public int ReadByte(Guid h) => sp.ReadByte();
        /// <summary>
        /// The ref buffer is filled on the service side and sent back to the caller with the reply.
        /// </summary>
        public int Read(Guid handle, ref byte[] buffer, int offset, int count) => sp.Read(buffer, offset, count);

        public void DiscardOutBuffer(Guid h) => sp.DiscardOutBuffer();
        public void DiscardInBuffer(Guid h) => sp.DiscardInBuffer();
        public void BaseStreamFlush(Guid h) => sp.BaseStreamFlush();

        public void Subscribe(Guid h)
        {
            lock (subs)
            {
                if (!subs.Contains(Callback)) // check if subscriber is already added (avoid duplicates)
                    subs.Add(Callback);
            }
        }

        public void Unsubscribe(Guid h)
        {
            lock (subs)
            {
                // Removes by reference, matching the callback channel of the calling session.
                subs.RemoveAll(cb => ReferenceEquals(cb, Callback));
            }
        }

        /// <summary>
        /// Runs from the channel's Closed or Faulted handler. Exceptions from closing or disposing
        /// the port are swallowed so they don't escape those handlers.
        /// </summary>
        private void CleanupSession()
        {
            try
            {
                sp?.Close();
                sp?.Dispose();
            }
            catch { }
        }
        #endregion
    }
}
