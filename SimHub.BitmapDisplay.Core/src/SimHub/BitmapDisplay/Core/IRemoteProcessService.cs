/*
 * Contract for a service that can ask its host to shut down through a standard EventHandler event.
 */
using SimHub.BitmapDisplay.Core;
using System;

namespace SimHub.BitmapDisplay.Core
{
    public interface IRemoteProcessService
    {
        event EventHandler HostShutdownRequested;
    }
}
