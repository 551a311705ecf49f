/*
 * Provides a motion output that drives no hardware: each update turns the geometry result into ten
 * axis values, and a window shows them as numbers, role names and charts. UpdateInternal stores
 * each update as a fresh snapshot in lastDummyState. UpdateUIData later copies that snapshot into
 * the bound DummyState and adds chart points. StartInternal must run for the window to exist, and
 * closing the window clears ui so the next start builds a new window and a new DummyState.
 * SimulateFailure, SimulateNotFound and SafetyStopEngaged produce failure, not-found and
 * emergency-stop states without any device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Newtonsoft.Json;

using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Outputs.Dummy.UI;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Render;

using SimHub.Motion;

namespace SimHub.Plugins.Motion.Outputs.Dummy
{
    /// <summary>
    /// With opt-in serialization, members here that lack [JsonProperty], including DummyState and
    /// SafetyStopEngaged, are left out of the JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DummyOutput : MotionOutputBase<DummyOutputSettings>
    {
        /// <summary>
        /// Snapshot written by UpdateInternal, replaced by a new instance on each update; null
        /// until the first update, so UpdateUIData falls back to 0 and false.
        /// </summary>
        private DummyState lastDummyState;
        /// <summary>
        /// Instance bound to the window; UpdateUIData writes into it, and StartInternal replaces it
        /// whenever it builds a new window.
        /// </summary>
        private DummyState _dummyState = new DummyState();
        /// <summary>
        /// The open window, or null before the first start and after the window is closed.
        /// </summary>
        private DummyStateUI ui;
        private bool _safetyStopEngaged;

        protected override void KeepAliveInternal(CompositeGeometryResult geometryResult)
        {
            // Same mapping as in StartInternal and UpdateInternal: an engaged safety stop reports
            // EStopped, otherwise None, so a change to the flag takes effect on whichever of these
            // runs next.
            this.SafetyState = this.SafetyStopEngaged ? SimHub.Plugins.Motion.Contracts.SafetyState.EStopped : SafetyState.None;
        }

        public override void CloseChildViews()
        {
            this.ui?.Close();
        }

        [JsonIgnore]
        public override string Name => "Testing virtual output";

        [JsonIgnore]
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandVirtual.png";

        public DummyState DummyState
        {
            get => _dummyState;
            set
            {
                if (Equals(_dummyState, value)) return;
                _dummyState = value;
                OnPropertyChanged(nameof(this.DummyState));
            }
        }

        /// <summary>
        /// A new settings control is built on every read, each one pointing back at this output.
        /// </summary>
        public override Control SettingsControl => new UI.DummyOutputSettings() {Output = this};

        public bool SafetyStopEngaged
        {
            get => _safetyStopEngaged;
            set
            {
                if (_safetyStopEngaged == value) return;
                _safetyStopEngaged = value;
                OnPropertyChanged(nameof(this.SafetyStopEngaged));
            }
        }

        protected override void StartInternal()
        {
            this.SafetyState = this.SafetyStopEngaged ? SimHub.Plugins.Motion.Contracts.SafetyState.EStopped : SafetyState.None;
            // The window is created on the WPF dispatcher because UI objects must belong to the UI
            // thread; InvokeAsync only queues the work, so ConnectionState below is set before the
            // window exists.
            System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // An existing window is reused and only shown again; a new window gets a fresh
                // DummyState and a blank snapshot.
                if (ui == null)
                {
                    DummyState = new DummyState();
                    ui = new DummyStateUI()
                    {
                        DummyState = DummyState,
                        DummyOutput = this
                    };
                    // Without this handler ui would keep pointing at a closed window, and calling
                    // Show on a closed WPF window throws.
                    ui.Closed += Ui_Closed;
                    lastDummyState = new DummyState();
                }
                ui.Show();
            });
            // notFoundSimulate is read only here, so toggling it affects the next start, not an
            // output that is already running.
            if (notFoundSimulate)
            {
                ConnectionState = OutputConnectionState.NotFound;
            }
            else
            {
                ConnectionState = OutputConnectionState.Connected;
            }
        }

        private void Ui_Closed(object sender, EventArgs e)
        {
            // Lets the next StartInternal build a new window.
            ui = null;
        }

        public override void StopInternal()
        {
            // Only the reported state changes; the window stays open.
            ConnectionState = OutputConnectionState.Disconnected;
        }

        protected override void UpdateInternal(CompositeGeometryResult geometryResult, DummyOutputSettings currentSettings)
        {
            this.SafetyState = this.SafetyStopEngaged ? SimHub.Plugins.Motion.Contracts.SafetyState.EStopped : SafetyState.None;
            try
            {
                var role = this.GetActuatorRole(0, currentSettings);
                // Geometry axis indices 0 to 9 fill Axis1 to Axis10. ComPulse flips on every
                // update: with no earlier snapshot it starts at true, then goes false, true and so
                // on.
                this.lastDummyState = new DummyState()
                {
                    Axis1 = this.GetAxisValue(geometryResult, 0, currentSettings),
                    Axis2 = this.GetAxisValue(geometryResult, 1, currentSettings),
                    Axis3 = this.GetAxisValue(geometryResult, 2, currentSettings),
                    Axis4 = this.GetAxisValue(geometryResult, 3, currentSettings),
                    Axis5 = this.GetAxisValue(geometryResult, 4, currentSettings),
                    Axis6 = this.GetAxisValue(geometryResult, 5, currentSettings),
                    Axis7 = this.GetAxisValue(geometryResult, 6, currentSettings),
                    Axis8 = this.GetAxisValue(geometryResult, 7, currentSettings),
                    Axis9 = this.GetAxisValue(geometryResult, 8, currentSettings),
                    Axis10 = this.GetAxisValue(geometryResult, 9, currentSettings),
                    ComPulse = !(this.lastDummyState?.ComPulse ?? false)
                };
            }
            catch (Exception e)
            {
                // Any error is logged, reported as Failure and rethrown, so the caller still sees
                // it.
                MotionLogging.Current.Error(e.ToString());
                this.ConnectionState = OutputConnectionState.Failure;
                throw;
            }
        }

        public override void UpdateUIData()
        {
            // Role names are written by reflection: axis 0 sets Axis1Role and axis 9 sets
            // Axis10Role, so renaming those DummyState properties makes GetProperty return null
            // and SetValue throw.
            for (var axis = 0; axis < 10; axis++)
            {
                var axisRoleName = $"Axis{axis + 1}Role";
                var property = typeof(DummyState).GetProperty(axisRoleName);
                var role = this.GetActuatorRole(axis, Settings);
                // A null role or ActuatorRole.None shows Unassigned; a role with no match in
                // AvailableRoles leaves name null through FirstOrDefault.
                var name = "Unassigned";
                if (role != null && role.Role != ActuatorRole.None)
                {
                    name = Settings.ActuatorOrderingSettings.AvailableRoles
                        .FirstOrDefault(i=>i.Role == role.Role && i.MotionTarget == role.MotionTarget)?.DisplayName;
                }
                property.SetValue(this.DummyState, name);
            }

            // Before any update the snapshot is null, so every axis shows 0 and the pulse shows
            // false.
            this.DummyState.Axis1 = this.lastDummyState?.Axis1 ?? 0;
            this.DummyState.Axis2 = this.lastDummyState?.Axis2 ?? 0;
            this.DummyState.Axis3 = this.lastDummyState?.Axis3 ?? 0;
            this.DummyState.Axis4 = this.lastDummyState?.Axis4 ?? 0;
            this.DummyState.Axis5 = this.lastDummyState?.Axis5 ?? 0;
            this.DummyState.Axis6 = this.lastDummyState?.Axis6 ?? 0;
            this.DummyState.Axis7 = this.lastDummyState?.Axis7 ?? 0;
            this.DummyState.Axis8 = this.lastDummyState?.Axis8 ?? 0;
            this.DummyState.Axis9 = this.lastDummyState?.Axis9 ?? 0;
            this.DummyState.Axis10 = this.lastDummyState?.Axis10 ?? 0;
            this.DummyState.ComPulse = this.lastDummyState?.ComPulse ?? false;

            // Each refresh appends one point per axis, so the charts advance at the UI refresh
            // rate, not the update rate.
            this.DummyState.Axis1ChartPoints.AddPoint(this.DummyState.Axis1);
            this.DummyState.Axis2ChartPoints.AddPoint(this.DummyState.Axis2);
            this.DummyState.Axis3ChartPoints.AddPoint(this.DummyState.Axis3);
            this.DummyState.Axis4ChartPoints.AddPoint(this.DummyState.Axis4);
            this.DummyState.Axis5ChartPoints.AddPoint(this.DummyState.Axis5);
            this.DummyState.Axis6ChartPoints.AddPoint(this.DummyState.Axis6);
            this.DummyState.Axis7ChartPoints.AddPoint(this.DummyState.Axis7);
            this.DummyState.Axis8ChartPoints.AddPoint(this.DummyState.Axis8);
            this.DummyState.Axis9ChartPoints.AddPoint(this.DummyState.Axis9);
            this.DummyState.Axis10ChartPoints.AddPoint(this.DummyState.Axis10);
            
            this.DummyState.ChartController.RequestRender();

            // Only Connected counts; NotFound, Failure and Disconnected all show as not connected.
            this.DummyState.IsConnected = this.ConnectionState == OutputConnectionState.Connected;
            base.UpdateUIData();
        }

        internal void SimulateFailure()
        {
            // The state stays until something else sets ConnectionState, such as the next
            // StartInternal or StopInternal.
            this.ConnectionState = OutputConnectionState.Failure;
        }

        private bool notFoundSimulate;

        internal void SimulateNotFound()
        {
            // Each call flips the flag, so two calls cancel out.
            notFoundSimulate = !notFoundSimulate;
        }

        public override IEnumerable<string> GetReservedSerialPorts()
        {
            // This output uses no serial ports, so it reserves none.
            yield break;
        }
        
        protected override IEnumerable<string> GetOutputConfigurationErrorsInternal(bool ignoreAxisAssignment)
        {
            // Reports no configuration errors, whatever the value of ignoreAxisAssignment.
            yield break;
        }
    }
}
