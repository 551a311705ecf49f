/*
 * Wraps a LocatedBridge so BridgeLocated handlers receive the bridge that just passed its
 * connection check.
 */
using Q42.HueApi.Models.Bridge;

using System;

namespace SimHub.Plugins.SimuLight.HUE
{
    class LocatedBridgeEventArgs : EventArgs
    {
        public LocatedBridgeEventArgs(LocatedBridge bridge)
        {
            Bridge = bridge;
        }

        public LocatedBridge Bridge { get; }
    }
}
