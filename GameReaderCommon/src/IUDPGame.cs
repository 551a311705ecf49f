using System;

namespace GameReaderCommon
{
    /// <summary>
    /// Reader fed by UDP; GetNewReader returns a disposable listener bound to the given port, which
    /// the caller must dispose.
    /// </summary>
    public interface IUDPGame : IGameManager
    {
        int UDPPort { get; set; }
        IDisposable GetNewReader(int port);
    }
}
