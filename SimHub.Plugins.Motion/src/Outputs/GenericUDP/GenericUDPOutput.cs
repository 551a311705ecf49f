/*
 * Sends motion data as UDP datagrams to a configured address and port, using a protocol the user
 * defines in the settings. StartInternal disposes any earlier client, creates one for the target,
 * then, if enabled, pings the target and sets ConnectionState to Connected or Failure.
 * BeforeStartingMotion sends the start command and waits, UpdateInternal sends throttled update
 * frames, and BeforeStoppingMotion waits and then sends the stop command. StopInternal only marks
 * the output disconnected; the client remains until the next StartInternal disposes it.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Controls;
using SimHub.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using SimHub.Plugins.Motion.Outputs.GenericUDP.UI;
using SimHub.Plugins.Motion.Setup.Review;

namespace SimHub.Plugins.Motion.Outputs.GenericUDP
{
    public class GenericUDPOutput : MotionOutputBase<GenericUDPOutputSettings>
    {
        public GenericUDPOutput()
        {
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Optional);
            ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Optional);
        }

        public override Control SettingsControl => new UI.GenericUDPOutputSettings { Output = this };

        public override string Name => "Generic UDP output";

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandUDP.png";

        private UdpClient udpClient;

        /// <summary>
        /// The private setter raises a change notification only when a different client instance is
        /// set.
        /// </summary>
        public UdpClient UdpClient
        {
            get => udpClient;
            private set
            {
                if (Equals(udpClient, value)) return;
                udpClient = value;
                OnPropertyChanged(nameof(UdpClient));
            }
        }

        protected override void BeforeStartingMotion(CompositeGeometryResult geometryResult)
        {
            var startCmd = Settings.GenericProtocolDefinition.StartCommand.GetBytes(new ProtcolContext(i => GetAxisValue(geometryResult, i, Settings, false), geometryResult));
            // Needs the client that StartInternal creates; Send without an endpoint goes to the
            // host given when the client was created.
            UdpClient.Send(startCmd, startCmd.Length);
            Thread.Sleep(Settings.GenericProtocolDefinition.StartCommand.CommandDelay);
        }

        public override bool CanResetSettings => false;

        private DateTime lastUpdate;

        protected override void UpdateInternal(CompositeGeometryResult geometryResult, GenericUDPOutputSettings currentSettings)
        {
            try
            {
                var now = DateTime.UtcNow;
                // Same throttle as the serial output: with a 10 ms delay, a call 4 ms after the
                // last send is skipped, and the first call always sends.
                if ((now - lastUpdate).TotalMilliseconds < Settings.GenericProtocolDefinition.UpdateCommand.CommandDelay)
                    return;

                var data = Settings.GenericProtocolDefinition.UpdateCommand.GetBytes(new ProtcolContext(i => GetAxisValue(geometryResult, i, Settings, true), geometryResult));
                UdpClient.Send(data, data.Length);
                lastUpdate = now;
            }
            catch (Exception e)
            {
                // Errors are reported but not rethrown, so the caller carries on and the next
                // update tries again.
                ProcessCommunicationError(e);
            }
        }

        protected override void BeforeStoppingMotion()
        {
            Thread.Sleep(Settings.GenericProtocolDefinition.StopCommand.CommandDelay);
            var stopCmd = Settings.GenericProtocolDefinition.StopCommand.GetBytes(new ProtcolContext());
            UdpClient.Send(stopCmd, stopCmd.Length);
        }

        /// <summary>
        /// No configuration errors are reported, whatever ignoreAxisAssignment is.
        /// </summary>
        protected override IEnumerable<string> GetOutputConfigurationErrorsInternal(bool ignoreAxisAssignment)
        {
            yield break;
        }

        /// <summary>
        /// Uses no serial ports, so it reserves none.
        /// </summary>
        public override IEnumerable<string> GetReservedSerialPorts()
        {
            yield break;
        }

        public override void StopInternal()
        {
            // Does not close or dispose the client.
            ConnectionState = OutputConnectionState.Disconnected;
        }

        protected override void KeepAliveInternal(CompositeGeometryResult geometryResult)
        {
            //Nothing to do
        }

        protected override void StartInternal()
        {
            //Dispose any remaining
            UdpClient?.Dispose();

            // UDP has no handshake, so creating the client does not show whether the target can be
            // reached; the optional ping is the only check.
            UdpClient = new UdpClient(Settings.TargetIPAddress.ToString(), Settings.TargetPort);

            //Check target using ping
            if (Settings.CheckTargetUsingPing)
            {
                // Any status other than Success, such as a timeout after 300 ms, sets Failure and
                // returns, and the new client stays assigned.
                if (PingHost().Status != IPStatus.Success)
                {
                    LastErrorMessage = $"{CompleteName} : Host did not reply to ping";
                    MotionLogging.Current.Error(LastErrorMessage);
                    ConnectionState = OutputConnectionState.Failure;
                    return;
                }
                else
                {
                    MotionLogging.Current.Error($"{CompleteName} : UDP output, Host ping successful");
                    ConnectionState = OutputConnectionState.Connected;
                }

            }
            else
            {
                ConnectionState = OutputConnectionState.Connected;
            }
        }

        /// <summary>
        /// Runs synchronously, so StartInternal can block for up to the 300 ms timeout.
        /// </summary>
        PingReply PingHost()
        {
            Ping pingSender = new Ping();
            PingOptions options = new PingOptions();

            // Use the default Ttl value which is 128, this is the time to live/hop count for the packets. More info at: https://en.wikipedia.org/wiki/Ping#TTL_(Time_to_live)_and_hop_count
            // Dont fragment the packet
            options.DontFragment = true;
            // Create a buffer of 32 bytes of data to be transmitted.
            string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            // ASCII gives one byte per character, so the 32 characters make a 32-byte payload.
            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);
            int timeout = 300; // Timeout 300 ms.
            return pingSender.Send(Settings.TargetIPAddress, timeout, buffer, options);
        }
    }
}
