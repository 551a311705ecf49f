using System;

namespace SimHub.BitmapDisplay.Altavia.AirLink
{
    /// <summary>
    /// Wrapper for a leased connection that might be shared 
    /// with multiple drivers
    /// </summary>
    public interface IDisposableConnection<out T> : IDisposable
    {
        /// <summary>
        /// Disposing the wrapper releases this lease only; the shared connection may stay open for
        /// other holders.
        /// </summary>
        T Connection { get; }
    }
}
