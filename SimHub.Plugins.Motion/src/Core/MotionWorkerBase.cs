/*
 * Runs the motion pass shared by the timer-driven and thread-driven workers. SetCurrentGameState
 * stores the newest game data, ProcessCore hands every configured device a snapshot of it with a
 * fresh time step, and UpdateUIData publishes the same data and device UI updates into the
 * settings' worker state. Subclasses decide how often ProcessCore runs and implement DisposeCore
 * to end that loop. Dispose stops all devices in parallel, waiting up to 12 seconds, before
 * calling DisposeCore. A licence flag, refreshed on licence state changes, decides whether devices
 * get the real data or neutral defaults.
 */
using Newtonsoft.Json;
using SimHub.Motion;
using SimHub.Plugins.Motion.Effects.Implementations.Helpers;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Licensing;
using Simhub.Plugins.Motion.Settings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Threading.Tasks;

namespace SimHub.Plugins.Motion.Core
{
    internal abstract class MotionWorkerBase : IDisposable
    {
        protected Stopwatch stopwatch = new Stopwatch();
        protected object lockObj = new object();
        protected readonly TimeWatcher timeWatcher;
        protected readonly TimeWatcher uitimeWatcher;
        protected bool disposedValue;
        protected MotionInputData motionInputData;
        protected readonly MotionPluginSettings motionPluginSettings;
        private bool haslicence;
        public TimeData LastDt { get; private set; }
        protected abstract void DisposeCore();
        public MotionWorkerBase(MotionPluginSettings motionPluginSettings, TimeWatcher timeWatcher)
        {
            // Two separate copies of the given watcher, so the worker and UI steps both start from
            // the same moment but each call advances only its own clock.
            this.timeWatcher = new TimeWatcher(timeWatcher);
            uitimeWatcher = new TimeWatcher(timeWatcher);
            this.motionPluginSettings = motionPluginSettings;
            // This reads the caller's watcher, not the copies, so it does not move their starting
            // point.
            LastDt = timeWatcher.GetDtMs();
            stopwatch.Start();
            haslicence = GlobalLicenseManager.HasActiveMotionLicence();

            GlobalLicenseManager.StateChanged += GlobalLicenseManager_StateChanged;
        }

        private void GlobalLicenseManager_StateChanged(object sender, EventArgs e)
        {
            haslicence = GlobalLicenseManager.HasActiveMotionLicence();
           
        }


        /// <summary>
        /// Starts at -1, so the first pass is normally treated as key data.
        /// </summary>
        private double lastSourceMotionInputDataTimeMs = -1;

        /// <summary>
        /// One pass of the worker: takes the time step and hands each device its own view of the
        /// latest game state, marked as key data when the game sent a new frame since the last pass.
        /// Without a motion licence or trial the devices get neutral default data.
        /// </summary>
        protected void ProcessCore()
        {
            LastDt = timeWatcher.GetDtMs();
            // Read once into a local so a concurrent SetCurrentGameState cannot swap the data
            // mid-pass; every device sees the same object.
            var source = motionInputData;
            if (source == null)
            {
                return;
            }
            // Example: after a pass that saw frame time 1000, a pass seeing 1000 again is not key
            // and one seeing 1016 is; the time is recorded even when devices get default data.
            var isKeyData = source.TimeData.TimeMs != lastSourceMotionInputDataTimeMs;
            lastSourceMotionInputDataTimeMs = source.TimeData.TimeMs;
            // The trial check runs on each pass, while the licence flag changes only through the
            // event handler.
            IMotionInputData shared = haslicence || GlobalLicenseManager.MotionTrialActive() ? source : new MotionInputData();
            foreach (var device in motionPluginSettings.Devices)
            {
                // A failing device is logged and the pass moves on to the next device.
                try
                {
                    device.Update(LastDt, new MotionInputDataSnapshot(shared, LastDt, source.TimeData, isKeyData));
                }
                catch (Exception ex)
                {
                    MotionLogging.Current.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// The handler is removed on every call, but stopping devices and DisposeCore run only
        /// once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            GlobalLicenseManager.StateChanged -= GlobalLicenseManager_StateChanged;
            if (!disposedValue)
            {

                var tasks = new List<Task>();
                foreach (var device in motionPluginSettings.Devices)
                {
                    var d = device?.Output;
                    tasks.Add(Task.Run(() =>
                    {
                        device.Stop();
                    }));
                }

                // After at most 12 seconds this goes on to DisposeCore whether or not every Stop
                // has returned.
                Task.WaitAll(tasks.ToArray(), 12000);

                DisposeCore();
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }



        internal void UpdateUIData()
        {
            // Uses its own watcher, so this step is the time since the last UI update, not since
            // the last worker pass.
            var dt = uitimeWatcher.GetDtMs();

            foreach (var device in motionPluginSettings.Devices)
            {
                device.UpdateUIData(dt);
            }

            motionPluginSettings.WorkerState.LastWorkerTimeInterval = LastDt.DtMs;
            // Compares the newest data with what the previous UI update stored, so it must run
            // before the next line replaces that field; missing data counts as zero contacts.
            motionPluginSettings.WorkerState.ContactCountChanged = !((this.motionInputData?.FlightGroundContactsCount ?? 0) == (motionPluginSettings.WorkerState.CurrentMotionInputData?.FlightGroundContactsCount ?? 0));
            motionPluginSettings.WorkerState.CurrentMotionInputData = this.motionInputData;
            motionPluginSettings.WorkerState.CurrentSpeedLocal = PluginManager.Instance.GameManager.KmhToLocalSpeedUnit((double)(this?.motionInputData?.GroundSpeed ?? 0));
            motionPluginSettings.WorkerState.CurrentSpeedUnit = PluginManager.Instance.GameManager.GameUnitSettings.LocalSpeedUnitString;
            motionPluginSettings.WorkerState.CurrentTLAngle = TractionLossEffectHelper.GetTLAngle(motionPluginSettings.WorkerState.CurrentMotionInputData);
        }

        /// <summary>
        /// Changes the given object: before it becomes current, the accelerations and pitch are
        /// copied into the belt and unfiltered fields, so those start out equal to the values as
        /// received. A null argument throws here.
        /// </summary>
        internal void SetCurrentGameState(MotionInputData motionInputData)
        {
            motionInputData.BeltAccelerationSurge = motionInputData.AccelerationSurge;
            motionInputData.BeltAccelerationHeave = motionInputData.AccelerationHeave;
            motionInputData.BeltAccelerationSway = motionInputData.AccelerationSway;
            motionInputData.UnfilteredAccelerationSurge = motionInputData.AccelerationSurge;
            motionInputData.UnfilteredAccelerationHeave = motionInputData.AccelerationHeave;
            motionInputData.UnfilteredAccelerationSway = motionInputData.AccelerationSway;
            motionInputData.UnfilteredOrientationPitchDegrees = motionInputData.OrientationPitchDegrees;

            this.motionInputData = motionInputData;
        }



    }
}
