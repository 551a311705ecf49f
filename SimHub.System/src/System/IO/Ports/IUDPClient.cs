/*
 * UDP sender offering the same logging hooks as ISerialPort: separators, external events and
 * data-kind marks.
 */
using System;

namespace System.IO.Ports
{
    public interface IUDPClient : IDisposable
    {
        int Send(byte[] dgram, int bytes);
        void LogSeparator();
        void LogExternalEvent(string eventName, string message);
        void MarkNextBinaryDataKind(string kind, int dedupLevel);
    }
}
