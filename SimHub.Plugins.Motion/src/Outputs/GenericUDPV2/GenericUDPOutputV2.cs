/*
 * Sends motion data to a UDP target by turning the commands of a generic protocol definition into
 * bytes and sending them at configured delays. StartInternal disposes any previous client and
 * creates a new one, wrapped for logging when enabled. It then optionally pings the target once
 * and sets the connection state. With continuous checks, a ping service keeps running and its
 * failure switches the state to Failure. The lifecycle hooks send the start, connected, idle,
 * update, stop and disconnect command lists. Most of these hooks pass exceptions to
 * ProcessCommunicationError and rethrow them.
 */
using GameReaderCommon;
using static SimHub.Logging;
using SimHub.Motion;
using SimHub.Plugins.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Outputs.GenericUDPV2
{
    public class GenericUDPOutputV2 : MotionOutputBase<GenericUDPOutputSettingsV2>
    {
        /// <summary>
        /// Set only when a ping service keeps running after start, and null otherwise; it is read
        /// and replaced only under pingServiceSync.
        /// </summary>
        private PingService pingService;
        private IUDPClient udpClient;
        /// <summary>
        /// Started at construction; its elapsed seconds time-stamp each send recorded in the
        /// updates dictionary.
        /// </summary>
        private Stopwatch sw = Stopwatch.StartNew();

        public GenericUDPOutputV2()
        {
            ReviewManager.Register(Setup.Review.ReviewKey.Controller_Connection, Setup.Review.ReviewDefaultBehaviour.Optional);
            ReviewManager.Register(Setup.Review.ReviewKey.Controller_Mapping, Setup.Review.ReviewDefaultBehaviour.Optional);
        }

        /// <summary>
        /// Builds a new control on every read, bound to this output.
        /// </summary>
        public override System.Windows.Controls.Control SettingsControl => new UI.GenericUDPOutputSettingsV2() { Output = this };

        /// <summary>
        /// Name of the output
        /// </summary>
        public override string Name => "Generic UDP output";

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandUDP.png";

        private readonly object pingServiceSync = new object();

        public IUDPClient UdpClient
        {
            get => udpClient;
            private set
            {
                if (object.Equals(udpClient, value))
                {
                    return;
                }

                udpClient = value;
                OnPropertyChangedAuto(nameof(UdpClient));
            }
        }

        public override bool CanResetSettings => false;

        /// <summary>
        /// UDP uses no serial ports, so this yields nothing.
        /// </summary>
        public override IEnumerable<string> GetReservedSerialPorts()
        {
            yield break;
        }

        public override void StopInternal()
        {
            // Stopping and unsubscribing the ping service first keeps its failure handler from
            // setting Failure after the state becomes Disconnected.
            StopPingService();
            ConnectionState = OutputConnectionState.Disconnected;
        }

        protected override void StartInternal()
        {
            // Clears any ping service left from a previous start, so only the one created below
            // can raise Failed.
            StopPingService();

            // Before applying the output settings, we apply the defaults to all the local entries that are not overriden in the software
            Settings.GenericProtocolDefinition.SettingsBuilder.DataUpdate(null);

            // Before configuring the UDP client, we make sure any existing one is closed
            UdpClient?.Dispose();

            if (Settings?.EnableDataLogging ?? false == true)
            {
                UdpClient = new LoggingUDPClient(new SHUdpClient(Settings.TargetIPAddress.ToString(), Settings.TargetPort), Settings.PortDescription.Replace(":", "_"));
            }
            else
            {
                UdpClient = new SHUdpClient(Settings.TargetIPAddress.ToString(), Settings.TargetPort);
            }

            var logs = Settings as ILoggableOutputSettings;
            if (logs != null)
            {
                // Clears the shown logging file on each start; only a logging client gets the
                // handler that fills in the file name once it begins writing.
                logs.CurrentLoggingFile = null;

                if (UdpClient is LoggingUDPClient logClient)
                {
                    logClient.LogWriteStarted += (s, f) =>
                    {
                        logs.CurrentLoggingFile = f;
                    };
                }
            }


            if (Settings.CheckTargetUsingPing)
            {
                // This local shadows the field and is stored in it only when continuous checking
                // is enabled.
                var pingService = new PingService(Settings.TargetIPAddress, 1000, 300);
                UdpClient.LogExternalEvent("Ping", "Pinging target host before starting UDP communication");

                var pingResult = pingService.Ping();
                switch (pingResult.Status)
                {
                    case IPStatus.Success:
                        UdpClient.LogExternalEvent("PingResult", string.Format("Ping successful : time {0:0.00}ms", pingResult.RoundtripTime));
                        MotionLogging.Current.Info(string.Format("{0} : UDP output, Ping successful : time {1:0.00}ms", CompleteName, pingResult.RoundtripTime));
                        ConnectionState = OutputConnectionState.Connected;
                        // The handler is attached and the field published before Start, so a
                        // failure on the first periodic ping is not missed.
                        if (Settings.KeepCheckingTargetUsingPing)
                        {
                            pingService.Failed += PingService_Failed;
                            lock (pingServiceSync)
                            {
                                this.pingService = pingService;
                            }

                            pingService.Start();
                        }
                        else
                        {
                            pingService.Dispose();
                        }
                        break;
                    // Any status other than Success lands here and marks the output as Failure.
                    default:
                        pingService.Dispose();
                        UdpClient.LogExternalEvent("PingResult", string.Format("Ping failed : {0}", pingResult.Status));
                        LastErrorMessage = CompleteName + " : Host did not reply to ping";
                        MotionLogging.Current.Error(LastErrorMessage);
                        ConnectionState = OutputConnectionState.Failure;
                        break;
                }
            }
            else
            {
                ConnectionState = OutputConnectionState.Connected;
            }
        }

        private void StopPingService()
        {
            // Swaps the field to null under the lock, then unsubscribes and disposes outside it;
            // the failure handler takes the same lock, so it sees null and returns.
            PingService pingServiceLocal;
            lock (pingServiceSync)
            {
                pingServiceLocal = pingService;
                pingService = null;
            }

            if (pingServiceLocal != null)
            {
                pingServiceLocal.Failed -= PingService_Failed;
                pingServiceLocal.Dispose();
            }
        }

        private void PingService_Failed(object sender, PingFailedEventArgs e)
        {
            lock (pingServiceSync)
            {
                // Ignores failures from a service that was already replaced or stopped, and any
                // failure while the output is not Connected.
                if (ReferenceEquals(pingService, sender) == false || ConnectionState != OutputConnectionState.Connected)
                {
                    return;
                }

                // Clearing the field means further failures from the same service pass the check
                // above and are ignored, so one outage is reported once.
                pingService = null;
                LastErrorMessage = CompleteName + " : Host did not reply to ping";
                ConnectionState = OutputConnectionState.Failure;
            }

            UdpClient?.LogExternalEvent("PingResult", "Periodic ping failed : " + e.Reason);
            MotionLogging.Current.Error(LastErrorMessage + " (" + e.Reason + ")");
        }

        protected override void BeforeStartingMotion(CompositeGeometryResult geometryResult)
        {
            // Start commands receive the geometry so they can encode axis values, then the
            // smallest update delay passes before the first update.
            ExecuteCommands(Settings.GenericProtocolDefinition.StartCommands, geometryResult);
            WaitMinUpdateDelay();
        }

        public override void DataUpdate(PluginManager pluginManager, GameData data)
        {
            // Reapplies protocol defaults on every game data tick, using the same null argument as
            // at start.
            Settings.GenericProtocolDefinition.SettingsBuilder.DataUpdate(null);
        }

        private void WaitMinUpdateDelay()
        {
            // Uses the smallest CommandDelay among the update commands, or 0 if there are none;
            // delays of 20 and 50 block the calling thread for 20 ms.
            var waitingCommand = Settings.GenericProtocolDefinition.UpdateCommands.MinOrDefault(i => i.CommandDelay, 0);
            if (waitingCommand > 0)
            {
                Thread.Sleep(waitingCommand);
            }
        }

        public override int RefreshRateMs
        {
            get
            {
                // The protocol's ideal delay depends on whether idle mode is started; when it is
                // null, the base refresh rate is used.
                var userRefreshRate = Settings.GenericProtocolDefinition.GetIdealWaitDelay(IsIdleStarted());
                return userRefreshRate ?? base.RefreshRateMs;
            }
        }

        protected override void UpdateInternal(CompositeGeometryResult geometryResult, GenericUDPOutputSettingsV2 currentSettings)
        {
            try
            {
                ExecuteUpdateCommands(geometryResult, Settings.GenericProtocolDefinition.UpdateCommands);
            }
            catch (System.Exception ex)
            {
                ProcessCommunicationError(ex);
                throw;
            }
        }

        /// <summary>
        /// Maps each command to its last send time in seconds on sw; a command never sent reads as
        /// 0.
        /// </summary>
        private Dictionary<GenericCommand, double> updates = new Dictionary<GenericCommand, double>();

        private void ExecuteUpdateCommands(CompositeGeometryResult geometryResult, CommandCollection<GenericCommand> commands)
        {
            try
            {
                var currentTime = sw.Elapsed.TotalSeconds;

                // Read once per pass, so every command is compared against the same rate.
                var rate = RefreshRateMs;

                foreach (var command in commands)
                {
                    if (string.IsNullOrEmpty(command.Command))
                    {
                        continue;
                    }

                    // A command whose delay equals the refresh rate is sent on every pass, without
                    // the elapsed-time check.
                    var isBaseRefreshRate = (rate == command.CommandDelay);

                    var lastUpdateTime = updates.GetValueOrDefault(command, 0);

                    // Example: with CommandDelay 50 and a last send at 1.000 s, a pass at 1.030 s
                    // gives 30 ms and skips the command, while a pass at 1.055 s gives 55 ms and
                    // sends it. A delay of 0 sends on every pass.
                    if (isBaseRefreshRate || (currentTime - lastUpdateTime) * 1000 >= command.CommandDelay)
                    {
                        // The context exposes axis values taken from the geometry through
                        // GetAxisValue, plus the current protocol setting properties; it is
                        // rebuilt for each command.
                        var commandBytes = command.GetBytes(new ProtcolContext(i => GetAxisValue(geometryResult, i, Settings, true, 0), geometryResult, Settings.GenericProtocolDefinition.SettingsBuilder.GetProperties(true).ToList()));
                        UdpClient.Send(commandBytes, commandBytes.Length);

                        UdpClient.LogSeparator();
                        // The time is recorded only after a successful send, so a command whose
                        // Send throws is retried on the next pass.
                        updates[command] = currentTime;
                    }
                }
            }
            catch (System.Exception ex)
            {
                ProcessCommunicationError(ex);
                throw;
            }
        }

        protected override IEnumerable<string> GetOutputConfigurationErrorsInternal(bool ignoreAxisAssignment)
        {
            // Having no update command is reported as a configuration error.
            if (Settings.GenericProtocolDefinition.HasUpdateCommand == false)
            {
                yield return "No update command has been configured";
            }
        }

        protected override void BeforeStoppingMotion()
        {
            try
            {
                // Leaves a gap of the smallest update delay after the last update before the stop
                // commands are sent.
                WaitMinUpdateDelay();
                ExecuteCommands(Settings.GenericProtocolDefinition.StopCommands, null);
            }
            catch (System.Exception ex)
            {
                ProcessCommunicationError(ex);
                throw;
            }
        }

        protected override void KeepAliveInternal(CompositeGeometryResult geometryResult)
        {
            try
            {
                // Idle commands run only when advanced phases are enabled; otherwise keep-alive
                // sends nothing.
                if (Settings.GenericProtocolDefinition.ShowAdvancedPhases)
                {
                    ExecuteUpdateCommands(geometryResult, Settings.GenericProtocolDefinition.IdleUpdateCommands);
                }
            }
            catch (System.Exception ex)
            {
                ProcessCommunicationError(ex);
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
                    ExecuteCommands(Settings.GenericProtocolDefinition.IdleStopCommands, null);
                }
            }
            catch (System.Exception ex)
            {
                ProcessCommunicationError(ex);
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
                    ExecuteCommands(Settings.GenericProtocolDefinition.IdleStartCommands, geometryResult);
                }
            }
            catch (System.Exception ex)
            {
                ProcessCommunicationError(ex);
                throw;
            }
        }

        public override void BeforeStopping()
        {
            try
            {
                // Disconnect commands, like the other advanced-phase lists, are sent only when
                // ShowAdvancedPhases is set.
                if (Settings.GenericProtocolDefinition.ShowAdvancedPhases)
                {
                    WaitMinUpdateDelay();
                    ExecuteCommands(Settings.GenericProtocolDefinition.DisconnectCommands, null);
                }
            }
            catch (System.Exception ex)
            {
                ProcessCommunicationError(ex);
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
                    ExecuteCommands(Settings.GenericProtocolDefinition.ConnectedCommands, null);
                }
            }
            catch (System.Exception ex)
            {
                ProcessCommunicationError(ex);
                throw;
            }
        }

        private void ExecuteCommands(IEnumerable<GenericCommandWithResponse> commandList, CompositeGeometryResult geometryResult)
        {
            // The cast lets the with-response lists reuse the same sender; only Send is called, so
            // no response is read here.
            ExecuteCommands(commandList.Cast<GenericCommand>(), geometryResult);
        }

        private void ExecuteCommands(IEnumerable<GenericCommand> commandList, CompositeGeometryResult geometryResult)
        {
            foreach (var command in commandList)
            {
                if (string.IsNullOrEmpty(command.Command))
                {
                    continue;
                }
                // Each command waits its own delay before sending; for example, a list with delays
                // 100 and 0 blocks the caller for at least 100 ms.
                System.Threading.Thread.Sleep(command.CommandDelay);
                // Without geometry (stop, connected, disconnect, idle stop), the axis function is
                // null, so only the settings properties are available for encoding.
                var commandBytes = command.GetBytes(new ProtcolContext(geometryResult == null ? null : new System.Func<int, double>(i => GetAxisValue(geometryResult, i, Settings, true, 0)), geometryResult, Settings.GenericProtocolDefinition.SettingsBuilder.GetProperties(true).ToList()));
                UdpClient.Send(commandBytes, commandBytes.Length);
            }
        }
    }
}
