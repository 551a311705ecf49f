/*
 * Line-indexed read access to a log, with change and discard notifications.
 */
using System;

namespace System.IO.Ports
{
    public interface ILogFileModel : IDisposable
    {
        int LineCount { get; }
        string ReadLine(int index);
        event Action LinesChanged;
        event Action<int> LinesDiscarded;
    }
}
