/*
 * Default game-specific hooks that readers override, together with UDP port and forwarding
 * handling. Setting the port replaces the data reader and carries the forward targets across.
 */
using GameReaderCommon.Feedback;
using GameReaderCommon.GameSettings.Car;
using static SimHub.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;

using TaltaZa.Extensions;
using GameReaderCommon.Replays;
using GameReaderCommon.GameSettings;

namespace GameReaderCommon
{
    public partial class GameManagerBase<rawDataType, readerType, serializationType> : IGameManager, ICarManager, IGameActionsProvider where readerType : IDisposable where serializationType : new()
    {
        #region game specific
        /// <summary>
        /// Hook called after an automatic configuration has been applied.
        /// </summary>
        public virtual void AutomaticConfigurationApplied()
        {

        }

        public virtual List<string> GetGameReportedPressedButtons()
        {
            return null;
        }


        /// <summary>
        /// Every assignment, even with the same port, disposes the current reader and asks
        /// IGameUDP's GetNewReader for a new one, so this manager must implement IUDPGame. Forward
        /// targets are copied from the old reader to the new one when both support forwarding. The
        /// port is stored only after the new reader is in place.
        /// </summary>
        public virtual int UDPPort
        {
            get { return _UDPPort; }
            set
            {
                var targets = new List<IPEndPoint>();
                var cached = this.datareader as IUDPForward;
                if (cached != null)
                {
                    targets = cached.UDPForwardTargets;
                }
                // A debugger break occurs, when a debugger is attached, when a port is changed after a reader existed.
                if (_UDPPort != 0 && this.datareader != null && System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break();
                }
                this.datareader?.Dispose();
                var newone = ((this as IUDPGame).GetNewReader(value));
                IUDPForward newreader = newone as IUDPForward;
                if (newreader != null)
                {
                    newreader.UDPForwardTargets = targets;
                }
                this.datareader = (readerType)newone;
                _UDPPort = value;
            }
        }

        public virtual Dictionary<int, double> GetSectorDefinitions()
        {
            return null;
        }

        /// <summary>
        /// Forwards to the reader's targets only when this manager implements IUDPForward.
        /// Otherwise get returns null and set does nothing.
        /// </summary>
        public virtual List<IPEndPoint> UDPForwardTargets
        {
            get
            {
                if (this is IUDPForward)
                {
                    return (this.datareader as IUDPForward).UDPForwardTargets;
                }
                return null;
            }
            set
            {
                if (this is IUDPForward)
                {
                    (this.datareader as IUDPForward).UDPForwardTargets = value;
                }
            }
        }

        #endregion
    }

}
