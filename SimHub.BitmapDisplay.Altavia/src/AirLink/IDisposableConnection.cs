/*
 * Pairs a leased connection with disposal that gives the lease back.
 */
using System;

namespace SimHub.BitmapDisplay.Altavia.AirLink
{
    public interface IDisposableConnection<out T> : IDisposable
    {
        T Connection { get; }
    }
}
