/*
 * Sends a user-defined byte protocol to a UDP target for each motion phase. StartInternal replaces
 * the UDP client, optionally wrapping it for logging and checking the host with a ping, and then
 * sets the connection state. The phase hooks run the matching command lists from the settings'
 * protocol definition. During motion and idle, ExecuteUpdateCommands throttles each command by its
 * own CommandDelay, using one stopwatch and per-command send times. Every hook that sends reports
 * a failure through ProcessCommunicationError and then rethrows it.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using SimHub.Plugins.Motion.Setup.Review;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using GameReaderCommon;
using SimHub.Motion;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Outputs.GenericUDPV2
{
    public class GenericUDPOutputV2 : MotionOutputBase<GenericUDPOutputSettingsV2>
    {
        #region Properties

        public GenericUDPOutputV2()
        {
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Optional);
            ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Optional);
        }

        /// <summary>
        /// A new settings control is created on each read and bound to this output.
        /// </summary>
        public override System.Windows.Controls.Control SettingsControl => new global::SimHub.Plugins.Motion.Outputs.GenericUDPV2.UI.GenericUDPOutputSettingsV2 { Output = this };

        public override string Name => "Generic UDP output";

        public override string PreviewIcon
        {
            get { return "/SimHub.Plugins.Motion;component/Ressources/BrandUDP.png"; }
        }

        private IUDPClient udpClient;
        public IUDPClient UdpClient
        {
            get { return this.udpClient; }
            private set
            {
                if (object.Equals(udpClient, value)) return;

                this.udpClient = value;

                this.OnPropertyChanged(nameof(UdpClient));
            }
        }

        public override bool CanResetSettings => false;


        #endregion

        /// <summary>
        /// A UDP output holds no serial port, so nothing is reserved.
        /// </summary>
        public override IEnumerable<string> GetReservedSerialPorts()
        {
            yield break;
        }

        #region Starting/Stopping motion

        public override void StopInternal()
        {
            // Only the state changes here; the UDP client remains until the next StartInternal
            // disposes and replaces it.
            this.ConnectionState = OutputConnectionState.Disconnected;
        }

        #endregion

        #region Starting logic

        /// <summary>
        /// Refreshes the settings builder so protocol properties are current, disposes the previous
        /// client, builds a new one and decides the connection state. A failed ping leaves the
        /// state at Failure, sets LastErrorMessage and returns.
        /// </summary>
        protected override void StartInternal()
        {
            // Auto build settings on connection
            Settings.GenericProtocolDefinition.SettingsBuilder.DataUpdate(null);

            ((IDisposable)UdpClient)?.Dispose();

            if (Settings?.EnableDataLogging == true)
            {
                UdpClient = new LoggingUDPClient(new SHUdpClient(Settings.TargetIPAddress.ToString(), Settings.TargetPort), Settings.PortDescription.Replace(":", "_"));
            }
            else
            {
                UdpClient = new SHUdpClient(Settings.TargetIPAddress.ToString(), Settings.TargetPort);
            }
            // The previous log file is cleared first. The handler is attached to the freshly
            // created client, so the settings only receive the file name of the current run.
            var logs = Settings as ILoggableOutputSettings;
            if (logs is not null)
            {
                logs.CurrentLoggingFile = null;
                if (UdpClient is LoggingUDPClient lc)
                    lc.LogWriteStarted += (object s, string f) =>
                    {
                        logs.CurrentLoggingFile = f;
                    };
            }

            // The ping outcome is also written to the client's log, so a logged session records
            // whether the target answered.
            if (Settings.CheckTargetUsingPing)
            {
                UdpClient.LogExternalEvent("Ping", "Pinging target host before starting UDP communication");

                var pingReply = this.PingHost();

                if (pingReply.Status != IPStatus.Success)
                {
                    UdpClient.LogExternalEvent("PingResult", $"Ping failed : {pingReply.Status}");
                    LastErrorMessage = $"{this.CompleteName} : Host did not reply to ping";
                    MotionLogging.Current.Error(LastErrorMessage);
                    this.ConnectionState = OutputConnectionState.Failure;
                    return;
                }
                else
                {
                    UdpClient.LogExternalEvent("PingResult", $"Ping successful : time {pingReply.RoundtripTime:0.00}ms");
                    MotionLogging.Current.Info($"{this.CompleteName} : UDP output, Ping successful : time {pingReply.RoundtripTime:0.00}ms");
                }

                this.ConnectionState = OutputConnectionState.Connected;
            }
            else
            {
                this.ConnectionState = OutputConnectionState.Connected;
            }
        }

        /// <summary>
        /// Sends one synchronous ICMP echo with a 32-byte ASCII payload, DontFragment set and a 300
        /// ms timeout. A start can therefore block for about 300 ms on a host that does not answer.
        /// </summary>
        private PingReply PingHost()
        {
            Ping myPing = new Ping();
            PingOptions pingOptions = new PingOptions();
            pingOptions.DontFragment = true;
            string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa"; //32 chars
            byte[] buffer = Encoding.ASCII.GetBytes(data);
            int timeout = 300;
            return myPing.Send(Settings.TargetIPAddress, timeout, buffer, pingOptions);
        }

        /// <summary>
        /// Start commands receive the geometry, so their axis placeholders can be filled. The pause
        /// afterwards spaces the first update command from the last start command.
        /// </summary>
        protected override void BeforeStartingMotion(CompositeGeometryResult geometryResult)
        {
            this.ExecuteCommands(this.Settings.GenericProtocolDefinition.StartCommands, geometryResult);

            WaitMinUpdateDelay();
        }

        #endregion

        #region Update logic

        /// <summary>
        /// The game data is ignored; each call only refreshes the settings builder.
        /// </summary>
        public override void DataUpdate(PluginManager pluginManager, GameData data)
        {
            Settings.GenericProtocolDefinition.SettingsBuilder.DataUpdate(null);
        }

        private void WaitMinUpdateDelay()
        {
            // Takes the smallest CommandDelay among the update commands, in milliseconds as passed
            // to Thread.Sleep. With delays of 2 and 5 it sleeps 2 ms, and it does not sleep when
            // the minimum is 0.
            var minInterval = Settings.GenericProtocolDefinition.UpdateCommands.MinOrDefault(i => i.CommandDelay, 0);
            if (minInterval > 0)
                Thread.Sleep(minInterval);
        }

        public override int RefreshRateMs
        {
            get
            {
                // The definition chooses a delay depending on whether idle is active; when it
                // returns none, the base refresh rate is used.
                var delay = Settings.GenericProtocolDefinition.GetIdealWaitDelay(this.IsIdleStarted());
                if (delay == null)
                    return base.RefreshRateMs;
                return delay.Value;
            }
        }

        /// <summary>
        /// The stopwatch runs from construction. updates stores, for each command object, the
        /// stopwatch time in seconds of its last send, and the motion and idle update lists share
        /// it.
        /// </summary>
        private Stopwatch sw = Stopwatch.StartNew();
        private Dictionary<GenericCommand, double> updates = new Dictionary<GenericCommand, double>();

        protected override void UpdateInternal(CompositeGeometryResult geometryResult, GenericUDPOutputSettingsV2 currentSettings)
        {
            try
            {
                this.ExecuteUpdateCommands(geometryResult, this.Settings.GenericProtocolDefinition.UpdateCommands);

            }
            catch (Exception e)
            {
                this.ProcessCommunicationError(e);
                throw;
            }
        }

        private void ExecuteUpdateCommands(CompositeGeometryResult geometryResult, GenericCommon.CommandCollection<GenericCommon.GenericCommand> commands)
        {
            try
            {
                // The time in seconds and the refresh rate in ms are read once, so every command
                // in this pass is compared against the same instant.
                var currentTime = sw.Elapsed.TotalSeconds;

                var currentDelay = RefreshRateMs;

                foreach (var command in commands)
                {
                    if (!string.IsNullOrEmpty(command.Command))
                    {
                        // A command whose delay equals the current refresh rate goes out on every
                        // pass; the others wait until their own delay has elapsed. Example: last
                        // sent at 1.000 s with a 10 ms delay, a pass at 1.008 s gives 8 ms and
                        // skips it, while a pass at 1.010 s sends it. A command never sent reads
                        // 0, so its diff is the whole stopwatch time and it is sent unless the
                        // stopwatch has run for less than its delay.
                        var isRoot = currentDelay == command.CommandDelay;
                        var diff = currentTime - updates.GetValueOrDefault(command);

                        if (isRoot || diff * 1000 >= command.CommandDelay)
                        {
                            // Axis values are fetched lazily through the callback, and the
                            // settings properties are listed anew for each command sent.
                            var bytes = command.GetBytes(new ProtcolContext(
                                i => GetAxisValue(geometryResult, i, Settings),
                                geometryResult,
                                Settings.GenericProtocolDefinition.SettingsBuilder.GetProperties().ToList()
                           ));

                            this.UdpClient.Send(bytes, bytes.Length);
                            this.UdpClient.LogSeparator();
                            // The timestamp is stored only after Send returns. A failing send is
                            // therefore not recorded, and its exception reaches the catch below.
                            updates[command] = currentTime;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                this.ProcessCommunicationError(e);
                throw;
            }
        }

        /// <summary>
        /// Only a missing update command is reported; ignoreAxisAssignment has no effect here.
        /// </summary>
        protected override IEnumerable<string> GetOutputConfigurationErrorsInternal(bool ignoreAxisAssignment)
        {
            if (!this.Settings.GenericProtocolDefinition.HasUpdateCommand)
            {
                yield return "No update command has been configured";
            }
        }

        #endregion

        #region Stopping logic

        protected override void BeforeStoppingMotion()
        {
            try
            {
                WaitMinUpdateDelay();
                // Stop commands are built without geometry, so the ProtcolContext gets no axis
                // callback.
                this.ExecuteCommands(this.Settings.GenericProtocolDefinition.StopCommands, null);
            }
            catch (Exception e)
            {
                this.ProcessCommunicationError(e);
                throw;
            }
        }

        #endregion

        #region Idle Phase

        protected override void KeepAliveInternal(CompositeGeometryResult geometryResult)
        {
            try
            {
                // Idle update commands are sent only when advanced phases are shown; otherwise
                // nothing goes out while idle.
                if (Settings.GenericProtocolDefinition.ShowAdvancedPhases)
                {
                    this.ExecuteUpdateCommands(geometryResult, this.Settings.GenericProtocolDefinition.IdleUpdateCommands);
                }
            }
            catch (Exception e)
            {
                this.ProcessCommunicationError(e);
                throw;
            }
        }

        protected override void BeforeStoppingIdle()
        {
            try
            {
                if (Settings.GenericProtocolDefinition.ShowAdvancedPhases)
                {
                    WaitMinUpdateDelay();
                    this.ExecuteCommands(this.Settings.GenericProtocolDefinition.IdleStopCommands, null);
                }
            }
            catch (Exception e)
            {
                this.ProcessCommunicationError(e);
                throw;
            }
        }

        protected override void BeforeStartingIdle(CompositeGeometryResult geometryResult)
        {
            try
            {
                if (Settings.GenericProtocolDefinition.ShowAdvancedPhases)
                {
                    WaitMinUpdateDelay();
                    this.ExecuteCommands(this.Settings.GenericProtocolDefinition.IdleStartCommands, geometryResult);
                }
            }
            catch (Exception e)
            {
                this.ProcessCommunicationError(e);
                throw;
            }
        }

        #endregion

        #region Other handles

        /// <summary>
        /// Disconnect commands run only when ShowAdvancedPhases is on, like the other
        /// advanced-phase lists. Without it, this output sends only start, update and stop
        /// commands.
        /// </summary>
        public override void BeforeStopping()
        {
            try
            {
                if (Settings.GenericProtocolDefinition.ShowAdvancedPhases)
                {
                    WaitMinUpdateDelay();
                    this.ExecuteCommands(this.Settings.GenericProtocolDefinition.DisconnectCommands, null);
                }
            }
            catch (Exception e)
            {
                this.ProcessCommunicationError(e);
                throw;
            }
        }

        public override void AfterStarting()
        {
            try
            {
                if (Settings.GenericProtocolDefinition.ShowAdvancedPhases)
                {
                    WaitMinUpdateDelay();
                    this.ExecuteCommands(this.Settings.GenericProtocolDefinition.ConnectedCommands, null);
                }
            }
            catch (Exception e)
            {
                this.ProcessCommunicationError(e);
                throw;
            }
        }

        /// <summary>
        /// Commands with responses are sent as plain commands, and no reply is read from the UDP
        /// client here.
        /// </summary>
        private void ExecuteCommands(IEnumerable<GenericCommandWithResponse> commandList, CompositeGeometryResult geometryResult)
        {
            this.ExecuteCommands(commandList.Cast<GenericCommand>(), geometryResult);
        }

        /// <summary>
        /// Each non-empty command sleeps its own CommandDelay before sending, so the delays add up:
        /// three commands of 10 ms block for at least 30 ms. With null geometry, the axis callback
        /// is null too.
        /// </summary>
        private void ExecuteCommands(IEnumerable<GenericCommand> commandList, CompositeGeometryResult geometryResult)
        {
            foreach (GenericCommand command in commandList)
            {
                if (!string.IsNullOrEmpty(command.Command))
                {
                    System.Threading.Thread.Sleep(command.CommandDelay);

                    var bytes = command.GetBytes(new ProtcolContext(
                          geometryResult == null ? null : i => this.GetAxisValue(geometryResult, i, this.Settings),
                          geometryResult,
                          this.Settings.GenericProtocolDefinition.SettingsBuilder.GetProperties().ToList()
                     ));

                    this.UdpClient.Send(bytes, bytes.Length);
                }
            }
        }

        #endregion
    }
}
