/*
 * Implements the generic SMC3 motion output. Starting opens one controller per configured serial
 * port and combines them into a single axis controller; every update then sends each axis's target
 * to it. StartInternal stores the result of CreateController in the shared controller field, which
 * UpdateInternal, KeepAliveInternal, UpdateUIData and StopInternal all read, so start must come
 * before updates. Subclasses can change how a port's controller is built and how controllers are
 * combined, and they can add per-frame writes through OnUpdateInternal. UpdateUIData mirrors
 * controller settings and feedback into MotorStates for the settings view.
 */
using Newtonsoft.Json;
using SimHub.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using SimHub.Plugins.Motion.Outputs.SMC3_V2.Core;
using SimHub.Plugins.Motion.Outputs.SMC3_V2.UI;
using SimHub.Plugins.Motion.Setup.Review;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Windows.Controls;
using TaltaZa;
using TaltaZa.Extensions;
using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.Outputs.SMC3_V2
{
    public abstract class SMC3OutputV2<TSetting> :MotionOutputBase<TSetting>, ISMC3OutputV2 where TSetting : SMC3_V2OutputSettingsBase, ISMC3_V2OutputSettings
    {
        [JsonProperty]
        public ObservableCollection<MotorState> MotorStates { get; } = new ObservableCollection<MotorState>();
        protected ISmc3AxisController controller = null;
        /// <summary>
        /// Throttles KeepAliveInternal, so the controller's KeepAlive is sent only when Debounce
        /// returns true.
        /// </summary>
        private readonly Debouncer debouncer = new Debouncer(1000);

        public override void OnEvent(string message)
        {
            // Forwards a motion event to the controller's log when a controller exists. Before
            // start, or after a failed connection, the event is dropped.
            controller?.LogExternalEvent("MotionEvent", message);
        }

        public SMC3OutputV2()
        {
            Comments = "Preset compatible with https://www.xsimulator.net/community/threads/smc3-arduino-3dof-motor-driver-and-windows-utilities.4957/";
        }

        public SMC3_V2OutputSettingsBase SMC3Settings
        {
            get
            {
                return Settings;
            }
        }

        /// <summary>
        /// Yields one error for each port whose name is empty, so two unconfigured ports give two
        /// identical messages.
        /// </summary>
        protected override IEnumerable<string> GetOutputConfigurationErrorsInternal(bool ignoreAxisAssignment)
        {
            foreach (var port in Settings.Ports)
            {
                if (string.IsNullOrEmpty(port.Port))
                {
                    yield return "Serial port not defined";
                }
            }
        }

        protected override void Unpark(CompositeGeometryResult geometryResult, TSetting settings)
        {
            base.Unpark(geometryResult, settings);
        }

        /// <summary>
        /// Yields every non-empty configured port name in settings order and skips empty entries.
        /// </summary>
        public override IEnumerable<string> GetReservedSerialPorts()
        {
            foreach (var portWrapper in Settings.Ports)
            {
                if (!string.IsNullOrEmpty(portWrapper.Port))
                {
                    yield return portWrapper.Port;
                }
            }
        }

        public override Control SettingsControl => new SMC3V2OutputSettings() { Output = this };

        public override string Name => "SMC3 controller";
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandArduino.png";

        public GenericProtocolDefinitionV2 ProtocolDefinition { get; private set; }

        public GenericCommand UpdateCommand { get; private set; }

        public override void ResetSetupWarnings()
        {
            Settings.ActuatorOrderingSettings.ResetSetupWarnings();
        }

        protected override void BeforeStartingMotion(CompositeGeometryResult geometryResult)
        {

        }

        /// <summary>
        /// Builds one controller for a port, using the shared reset flag and the logging options.
        /// Subclasses override it to change the constructor arguments.
        /// </summary>
        protected virtual Smc3Controller CreateController(SerialPortWrapper port, bool log = false, Action<string> onLoggingWriteStarted = null, bool readControllerSettings = false)
        {
            return new Core.Smc3Controller(port.Port, Settings.ForceResetAtConnection, 500000, false, log, onLoggingWriteStarted, readControllerSettings);
        }

        /// <summary>
        /// By default, controllers are registered in the order of Settings.Ports; an empty list
        /// gives an empty composite.
        /// </summary>
        protected virtual CompositeSmc3Controller CreateAggregation(List<Core.Smc3Controller> controllers)
        {
            var aggregation = new CompositeSmc3Controller();
            foreach (var controller in controllers)
            {
                aggregation.Register(controller);
            }

            return aggregation;
        }

        /// <summary>
        /// Connects ports in settings order and stops at the first problem. An empty port name or a
        /// connection exception sets Failure. A port that is neither remote nor among the present
        /// port names sets NotFound. In each case every controller opened so far is disposed and
        /// null is returned. For example, with ports A and B where A connects and B is unplugged, A
        /// is disposed, the state ends as NotFound and no controller is stored.
        /// </summary>
        protected virtual ISmc3AxisController CreateController()
        {
            var controllers = new List<Smc3Controller>();
            foreach (var port in Settings.Ports)
            {
                Smc3Controller portController = null;

                if (!string.IsNullOrEmpty(port.Port))
                {
                    try
                    {
                        // Port names are compared case-insensitively, so com3 matches COM3.
                        if (SHSerialPortBase.IsRemotePort(port.Port) ||
                            SerialPortDescriptionHelper.GetPortNames().Any(i => i.Equals(port.Port, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            if (Settings is ILoggableOutputSettings loggable)
                            {
                                portController = CreateController(port, loggable.EnableDataLogging, (f) => { loggable.CurrentLoggingFile = f; },  Settings.ReadControllerSettings);
                            } 
                            else
                            {
                                portController = CreateController(port, false, null, Settings.ReadControllerSettings);
                            }

                            // The override gains are pushed to every axis only when both the
                            // override and controller-settings reading are enabled. They are then
                            // applied together in one ApplyPendingSettings call.
                            if(Settings.EnableMotorsParametersOverride && Settings.ReadControllerSettings)
                            {
                                for (int i = 0; i < portController.AxisCount; i++)
                                {
                                    portController.SetSettings(i, new Core.Smc3MotorSettings()
                                    {
                                        Kd = Settings.MotorsParametersOverride.Kd,
                                        Kp = Settings.MotorsParametersOverride.Kp,
                                        Ki = Settings.MotorsParametersOverride.Ki,
                                        Ks = Settings.MotorsParametersOverride.Ks,
                                    });
                                }

                                portController.ApplyPendingSettings();
                            }

                            // This is set after each port succeeds; a later failing port
                            // overwrites it.
                            ConnectionState = OutputConnectionState.Connected;
                            controllers.Add(portController);
                        }
                        else
                        {
                            LastErrorMessage = "Controller " + CompleteName + "(" + port.Name + ")  serial port not found";
                            MotionLogging.Current.Error(LastErrorMessage);
                            ConnectionState = OutputConnectionState.NotFound;
                            controllers.ForEach(i => i.Dispose());
                            return null;
                        }
                    }
                    catch (Exception ex)
                    {
                        LastErrorMessage = "Could not connect to controller " + CompleteName + "(" + port.Name + "): " + ex.Message;
                        MotionLogging.Current.Error(LastErrorMessage);
                        ConnectionState = OutputConnectionState.Failure;

                        portController?.Dispose();

                        controllers?.ForEach(i => i.Dispose());

                        return null;
                    }
                }
                else
                {
                    LastErrorMessage = "Controller " + CompleteName + "(" + port.Name + ") serial port not configured";
                    MotionLogging.Current.Error(LastErrorMessage);
                    ConnectionState = OutputConnectionState.Failure;

                    portController?.Dispose();

                    controllers?.ForEach(i => i.Dispose());

                    return null;
                }

                if (ConnectionState == OutputConnectionState.Connected)
                {
                    MotionLogging.Current.Info("Motion : Connected to motion controller " + CompleteName + " on port " + port.Port);
                }
            }

            return CreateAggregation(controllers);
        }

        public override void UpdateUIData()
        {
            // The field is read once so every call below uses the same controller, even if the
            // field is replaced in the meantime.
            var controller = this.controller;
            if (controller != null)
            {
                // With no axes, the positions of existing entries are zeroed before the collection
                // is resized to the axis count.
                if (controller.AxisCount == 0)
                {
                    foreach (var item in MotorStates)
                    {
                        item.Position = 0;
                    }
                }

                MotorStates.SetSize(controller.AxisCount, () => new MotorState());
                for (int i = 0; i < controller.AxisCount; i++)
                {
                    var setting = controller.GetSettings(i);
                    var feedback = controller.GetMotorFeedback(i);
                    var state = MotorStates[i];
                    state.CopyFrom(setting, feedback);
                    // Motor numbers are one-based, so axis 0 shows as motor 1.
                    state.MotorNumber = i + 1;
                }
            }
        }

        public override int RefreshRateMs => Settings.RefreshRateMs;

        protected virtual void OnUpdateInternal(CompositeGeometryResult geometryResult, TSetting currentSettings)
        {

        }

        /// <summary>
        /// Expects StartInternal to have stored a controller. Each axis index from 0 to AxisCount-1
        /// gets its value from GetAxisValue; for example, four axes produce a four-element target
        /// array.
        /// </summary>
        protected override void UpdateInternal(CompositeGeometryResult geometryResult, TSetting currentSettings)
        {
            try
            {
                controller.SetTargetsRelative(Enumerable.Range(0, controller.AxisCount).Select(i => GetAxisValue(geometryResult, i, currentSettings)).ToArray());

                // The hook runs after the targets are set and before WriteTargets, so anything it
                // queues is in place before the write.
                OnUpdateInternal(geometryResult, currentSettings);

                controller.WriteTargets();
            }
            catch (Exception ex)
            {
                // The error is reported and then rethrown, so the caller still sees the failure.
                ProcessCommunicationError(ex);
                throw;
            }
        }

        protected override void BeforeStoppingMotion()
        {
        }

        public override void StopInternal()
        {
            // Disposes the controller but leaves the field set; a later StartInternal replaces it.
            controller?.Dispose();
        }

        protected override void KeepAliveInternal(CompositeGeometryResult geometryResult)
        {
            if (debouncer.Debounce())
            {
                controller?.KeepAlive();
            }
        }

        protected override void StartInternal()
        {
            controller = CreateController();
        }
    }
}
