/*
 * Runs one serial WitMotion IMU for motion compensation: it connects, configures and recalibrates
 * the sensor on a background task, feeds it the rig's yaw each frame, and exposes its angles and
 * connection status as change-notifying properties for the UI. The host calls Initialize
 * repeatedly as a throttled watchdog, Update each frame for live yaw alignment, UpdateUIData to
 * refresh the displayed values, and Stop to release the port. Settings such as port, mounting
 * mode, zero orientation and drift are serialized, while live state is marked JsonIgnore. The
 * reader field is shared by the watchdog task and the other callers, and it is replaced or nulled
 * whenever the connection is rebuilt, disabled or fails.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SimHub.Motion;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.WitMotion;
using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.MotionCompensation
{
    public class WitMotionManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Current sensor connection. It is null while disabled, before the first successful
        /// connect, or after a failure has disposed it.
        /// </summary>
        private WitmotionImuReader witmotionImuReader;

        private bool isEnabled;

        private bool isConnected;

        private bool isConnecting;

        private string serialPort;

        private double yawCorrection;

        private bool yawDriftCorrectionEnabled = true;

        private WitmotionMountMode mountingMode;

        private float yaw;

        private float pitch;

        private float roll;

        private float uncorrectedYaw;

        private float uncorrectedPitch;

        private float uncorrectedRoll;

        private float yawDrift;

        /// <summary>
        /// Reference orientation captured by calibration. It is persisted and handed to each new
        /// reader, so a reconnect keeps the same zero.
        /// </summary>
        private Quaternion zeroOrientation = Quaternion.Identity;

        /// <summary>
        /// Background connection task. Initialize starts a new one only after this one has
        /// finished.
        /// </summary>
        private Task workTask;
        /// <summary>
        /// Tri-state used only to log connection changes once. Null means no attempt yet, so the
        /// first success or failure is logged; after that only transitions are logged.
        /// </summary>
        private bool? wasConnected;
        /// <summary>
        /// Wall-clock time of the last connection attempt, used to space reconnects at least 5
        /// seconds apart.
        /// </summary>
        private DateTime lastAttempt;
        /// <summary>
        /// TimeData milliseconds when the watchdog last ran, used to space watchdog runs more than
        /// 2000 ms apart.
        /// </summary>
        private double lastUpdate;

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    // Enabling or disabling resets both throttles, so the next Initialize call
                    // reacts at once instead of waiting out the delays.
                    OnSerialPortChanged();
                    OnPropertyChanged();
                }
            }
        }

        [JsonIgnore]
        public bool IsConnected
        {
            get
            {
                return isConnected;
            }
            set
            {
                if (isConnected != value)
                {
                    isConnected = value;
                    OnPropertyChanged();
                }
            }
        }

        [JsonIgnore]
        public bool IsConnecting
        {
            get
            {
                return isConnecting;
            }
            set
            {
                if (isConnecting != value)
                {
                    isConnecting = value;
                    OnPropertyChanged();
                }
            }
        }

        public string SerialPort
        {
            get
            {
                return serialPort;
            }
            set
            {
                // Ordinal comparison is case-sensitive, so "com3" and "COM3" count as different
                // ports and reset the throttles.
                if (!string.Equals(serialPort, value, StringComparison.Ordinal))
                {
                    serialPort = value;
                    OnSerialPortChanged();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Forces the watchdog to act on the next Initialize. With lastUpdate at -5000, a TimeMs of
        /// 0 gives 0 - (-5000) = 5000, which is more than 2000; lastAttempt at MinValue lets the
        /// 5-second reconnect gate pass.
        /// </summary>
        private void OnSerialPortChanged()
        {
            lastUpdate = -5000;
            lastAttempt = DateTime.MinValue;
        }

        public double YawCorrection
        {
            get
            {
                return yawCorrection;
            }
            set
            {
                if (yawCorrection != value)
                {
                    yawCorrection = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool YawDriftCorrectionEnabled
        {
            get
            {
                return yawDriftCorrectionEnabled;
            }
            set
            {
                if (yawDriftCorrectionEnabled != value)
                {
                    yawDriftCorrectionEnabled = value;
                    // Resetting the throttles lets the next watchdog pass push the new drift
                    // setting to the reader without delay.
                    OnSerialPortChanged();
                    OnPropertyChanged();
                }
            }
        }

        public WitmotionMountMode MountingMode
        {
            get
            {
                return mountingMode;
            }
            set
            {
                if (mountingMode != value)
                {
                    mountingMode = value;
                    // Top is derived from the mounting mode, so its change is announced here as
                    // well.
                    OnPropertyChanged(nameof(Top));
                    // The throttle reset lets the watchdog soon notice that the reader's mode no
                    // longer matches and recalibrate.
                    OnSerialPortChanged();
                    OnPropertyChanged();
                }
            }
        }

        [JsonIgnore]
        public float Yaw
        {
            get
            {
                return yaw;
            }
            private set
            {
                if (yaw != value)
                {
                    yaw = value;
                    OnPropertyChanged();
                }
            }
        }

        [JsonIgnore]
        public float Pitch
        {
            get
            {
                return pitch;
            }
            private set
            {
                if (pitch != value)
                {
                    pitch = value;
                    OnPropertyChanged();
                }
            }
        }

        [JsonIgnore]
        public float Roll
        {
            get
            {
                return roll;
            }
            private set
            {
                if (roll != value)
                {
                    roll = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Builds angles for the compensation pipeline directly from the reader's corrected
        /// relative values. Each value is null when no reader is attached.
        /// </summary>
        public _6DofData.SensorValues GetSensorValues()
        {
            var sensorValues = new _6DofData.SensorValues()
            {
                Yaw = witmotionImuReader?.RelativeYaw,
                Pitch = witmotionImuReader?.RelativePitch,
                Roll = witmotionImuReader?.RelativeRoll
            };
            return sensorValues;
        }

        [JsonIgnore]
        public float UncorrectedYaw
        {
            get
            {
                return uncorrectedYaw;
            }
            private set
            {
                if (uncorrectedYaw != value)
                {
                    uncorrectedYaw = value;
                    OnPropertyChanged();
                }
            }
        }

        [JsonIgnore]
        public float UncorrectedPitch
        {
            get
            {
                return uncorrectedPitch;
            }
            private set
            {
                if (uncorrectedPitch != value)
                {
                    uncorrectedPitch = value;
                    OnPropertyChanged();
                }
            }
        }

        [JsonIgnore]
        public float UncorrectedRoll
        {
            get
            {
                return uncorrectedRoll;
            }
            private set
            {
                if (uncorrectedRoll != value)
                {
                    uncorrectedRoll = value;
                    OnPropertyChanged();
                }
            }
        }

        public float YawDrift
        {
            get
            {
                return yawDrift;
            }
            set
            {
                if (yawDrift != value)
                {
                    yawDrift = value;
                    OnPropertyChanged();
                }
            }
        }

        public Quaternion ZeroOrientation
        {
            get
            {
                return zeroOrientation;
            }
            set
            {
                if (zeroOrientation != value)
                {
                    zeroOrientation = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Copies the reader's angles into the bindable properties and shows 0 when there is no
        /// reader. Each setter raises a change only when its value differs.
        /// </summary>
        internal void UpdateUIData()
        {

            Yaw = witmotionImuReader?.RelativeYaw ?? 0;
            Pitch = witmotionImuReader?.RelativePitch ?? 0;
            Roll = witmotionImuReader?.RelativeRoll ?? 0;
            UncorrectedYaw = witmotionImuReader?.UncorrectedRelativeYaw ?? 0;
            UncorrectedPitch = witmotionImuReader?.UncorrectedRelativePitch ?? 0;
            UncorrectedRoll = witmotionImuReader?.UncorrectedRelativeRoll ?? 0;
            // This check is false only when there is no reader. In that case the last drift
            // estimate is kept, and it can be handed to the next reader through SetCurrentDrift.
            if (witmotionImuReader?.EstimatedYawDrift != null)
                YawDrift = witmotionImuReader.EstimatedYawDrift;
        }

        /// <summary>
        /// Per-frame step. When enabled and the reader is initialized, it passes the rig's
        /// motion-compensation yaw and the clamped frame time in seconds to the reader's live yaw
        /// alignment.
        /// </summary>
        internal void Update(GeometryResult geometryResult, TimeData dt)
        {
            if (IsEnabled && witmotionImuReader?.Initialized == true )
            {
                witmotionImuReader.LiveYawAlignment((float)geometryResult.MotionCompensationTLYaw, (float)dt.ClampedDtSeconds);
            }

        }

        [JsonIgnore]
        public string ConnectionError
        {
            get
            {
                return connectionError;
            }
            private set
            {
                if (connectionError != value)
                {
                    connectionError = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Watchdog called repeatedly by the host. It starts a background task only when no task is
        /// running and more than 2000 ms of TimeData have passed since the last run; calls in
        /// between return immediately.
        /// </summary>
        internal void Initialize(TimeData dt)
        {
            if (workTask == null || workTask.IsCompleted || workTask.IsFaulted)
            {
                if (dt.TimeMs - lastUpdate > 2000)
                {
                    workTask = Task.Run(() =>
                    {
                        lastUpdate = dt.TimeMs;
                        try
                        {
                            // A reader that exists but is no longer initialized means the device
                            // dropped after connecting. This only reports the loss; the reconnect
                            // below replaces the reader.
                            if (witmotionImuReader != null && !witmotionImuReader.Initialized)
                            {
                                MotionLogging.Current.Error("WitMotion sensor lost on " + witmotionImuReader?.SerialPort);
                                ConnectionError = "Sensor lost";
                            }
                            if (IsEnabled)
                            {
                                // Reconnects are tried at most once per 5 seconds of wall-clock
                                // time, independent of the 2000 ms watchdog throttle.
                                if ((DateTime.UtcNow - lastAttempt).TotalSeconds > 5)
                                {
                                    lastAttempt = DateTime.UtcNow;
                                    // The connection is rebuilt when the reader is missing, not
                                    // initialized, or bound to a port other than the configured
                                    // one, for example after SerialPort changes from COM3 to COM4.
                                    if (witmotionImuReader?.Initialized != true || witmotionImuReader?.SerialPort != SerialPort)
                                    {
                                        witmotionImuReader?.Dispose();
                                        witmotionImuReader = null;

                                        // The system's port list is checked before anything is
                                        // opened. The early return below still runs the outer
                                        // finally, so lastUpdate is refreshed.
                                        var ports = TaltaZa.Serial.SerialPortDescriptionHelper.GetSerialPorts();
                                        if (!ports.Any(x => x.PortName == SerialPort))
                                        {
                                            if (!wasConnected.HasValue || wasConnected.Value)
                                                MotionLogging.Current.Error("WitMotion sensor serial port is missing : " + SerialPort);
                                            ConnectionError = "Serial port missing";
                                            wasConnected = false;
                                            IsConnected = false;
                                            IsFailure = true;
                                            IsConnecting = false;
                                            return;
                                        }

                                        WitmotionImuReader wit = null;
                                        try
                                        {
                                            IsConnecting = true;
                                            wit = new WitmotionImuReader(SerialPort);
                                            // Only a successful handshake gets the session
                                            // settings: 200 Hz output, 921600 baud and 42 Hz
                                            // bandwidth. The stored mounting mode, zero
                                            // orientation and drift follow, so the new reader
                                            // continues where the previous one stopped.
                                            if (wit.ConnectAndInitialize())
                                            {
                                                wit.ConfigureSession(
                                                    ReturnRate.Hz200,
                                                    BaudRate.B921600,
                                                    Bandwidth.Hz42);


                                                wit.SetMountingMode(MountingMode);
                                                wit.SetZeroQuaternion(ZeroOrientation);
                                                wit.SetCurrentDrift(YawDrift);
                                            }

                                            // Covers both a failed handshake and a setup that left
                                            // the reader uninitialized. The partly opened reader
                                            // is disposed so the port is released.
                                            if (wit?.Initialized != true)
                                            {
                                                if (!wasConnected.HasValue || wasConnected.Value)
                                                {
                                                    MotionLogging.Current.Error("WitMotion sensor connection attempt failure on " + wit?.SerialPort);
                                                    wasConnected = false;
                                                }
                                                IsConnecting = false;
                                                IsConnected = false;
                                                IsFailure = true;
                                                ConnectionError = "Initialization failed";

                                                wit?.Dispose();
                                                wit = null;
                                            }
                                            else
                                            {
                                                ConnectionError = null;
                                                if (!wasConnected.HasValue || !wasConnected.Value)
                                                {
                                                    MotionLogging.Current.Info("WitMotion sensor connected on " + wit?.SerialPort);
                                                    wasConnected = true;
                                                }
                                                IsConnecting = false;
                                                IsConnected = true;
                                                IsFailure = false;
                                                // This is the only place the shared field receives a
                                                // reader, and it happens only after setup has
                                                // succeeded.
                                                witmotionImuReader = wit;
                                            }
                                        }
                                        catch
                                        {
                                            // The partial reader is disposed before rethrowing.
                                            // The outer catch then clears the shared reader and
                                            // logs the message.
                                            wit?.Dispose();
                                            throw;
                                        }
                                        finally
                                        {
                                            // Runs on every path, so a thrown exception also
                                            // clears the connecting flag and restarts the 5-second
                                            // wait.
                                            IsConnecting = false;
                                            lastAttempt = DateTime.UtcNow;
                                        }
                                    }
                                }
                                // Runs on every watchdog pass while connected, so setting changes
                                // reach the reader within a few seconds without a reconnect.
                                if (witmotionImuReader?.Initialized == true)
                                {
                                    // A different mounting mode changes the sensor's axes. Flat
                                    // calibration and the zero orientation are redone, and the new
                                    // zero is stored for future reconnects.
                                    if (MountingMode != witmotionImuReader.MountMode)
                                    {
                                        // This allows reinitializing the mounting mode on the fly
                                        witmotionImuReader.SetMountingMode(MountingMode);
                                        witmotionImuReader?.CalibrateFlat();
                                        witmotionImuReader?.CaptureZeroOrientation();
                                        ZeroOrientation = witmotionImuReader.GetZeroQuaternion();
                                    }
                                    witmotionImuReader.SetMountYawCorrection(YawCorrection);
                                    witmotionImuReader.YawDriftCorrectionEnabled = YawDriftCorrectionEnabled;
                                }
                            }
                            else
                            {
                                // When disabled, the reader is released and the status is reset,
                                // so the UI shows neither a connection nor an error.
                                IsConnected = false;
                                IsFailure = false;
                                ConnectionError = null;
                                witmotionImuReader?.Dispose();
                                witmotionImuReader = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception from the attempt drops the reader. The next watchdog
                            // pass that finds the manager enabled tries again, subject to the
                            // 5-second gate.
                            IsConnected = false;
                            IsFailure = false;
                            witmotionImuReader?.Dispose();
                            witmotionImuReader = null;
                            MotionLogging.Current.Error("WitMotion error: " + ex.Message);
                        }
                        finally
                        {
                            // Also stamped at the end, so the 2000 ms spacing counts from when the
                            // task finished, not only from when it started.
                            lastUpdate = dt.TimeMs;
                        }

                    });

                }
            }
        }

        /// <summary>
        /// True for the horizontal mount. It is recomputed on each read and announced by the
        /// MountingMode setter.
        /// </summary>
        [JsonIgnore]
        public bool Top => MountingMode == WitmotionMountMode.Horizontal;

        private bool isFailure;
        private string connectionError;

        [JsonIgnore]
        public bool IsFailure
        {
            get
            {
                return isFailure;
            }
            private set
            {
                if (isFailure != value)
                {
                    isFailure = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Re-levels the sensor and captures the current pose as zero, storing it in
        /// ZeroOrientation so it persists. Returns false when there is no reader to calibrate.
        /// </summary>
        internal bool Calibrate()
        {
            if (witmotionImuReader != null)
            {
                witmotionImuReader?.CalibrateFlat();
                witmotionImuReader?.CaptureZeroOrientation();
                ZeroOrientation = witmotionImuReader.GetZeroQuaternion();
                return true;
            }
            return false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Releases the serial connection while the status flags keep their last values. The next
        /// Initialize pass while enabled connects again.
        /// </summary>
        internal void Stop()
        {
            witmotionImuReader?.Dispose();
            witmotionImuReader = null;
        }
    }

}
