/*
 * Talks to a WitMotion IMU over a serial port. It probes baud rates until quaternion frames
 * arrive, then sends settings as 5-byte frames. Each setting is preceded by a fixed prechange
 * frame and followed by a save. Incoming 11-byte frames are parsed on the port's DataReceived
 * event. Each quaternion frame becomes yaw, pitch and roll relative to a captured zero
 * orientation, with a mount yaw offset and an optional drift correction applied. LiveYawAlignment,
 * fed by the caller, slowly adjusts that drift correction while the expected and measured yaw stay
 * steady near zero.
 */
using System;
using System.IO.Ports;
using System.Numerics;
using System.Threading;

namespace SimHub.WitMotion
{
    public class WitmotionImuReader
    {
        /// <summary>
        /// Degrees relative to the zero orientation, after the mount yaw offset and, when enabled,
        /// the drift correction. Yaw and roll change sign for the HorizontalStickerDown mount.
        /// </summary>
        public float RelativeYaw { get; private set; }
        public float RelativePitch { get; private set; }
        public float RelativeRoll { get; private set; }

        /// <summary>
        /// The same angles taken from the raw relative rotation, with no mount offset or drift
        /// correction.
        /// </summary>
        public float UncorrectedRelativeYaw { get; private set; }
        public float UncorrectedRelativePitch { get; private set; }
        public float UncorrectedRelativeRoll { get; private set; }

        private ISerialPort _serialPort;
        private string _portName;
        /// <summary>
        /// Indexed by BaudRate code minus one. For example, B115200 (0x06) gives index 5, which is
        /// 115200.
        /// </summary>
        private readonly int[] _baudRates = {
            4800, 9600, 19200, 38400, 57600, 115200, 230400, 460800, 921600
        };

        /// <summary>
        /// Holds bytes left over from the last parse, so a frame split across two DataReceived
        /// events is still decoded.
        /// </summary>
        private byte[] _buffer = new byte[0];
        /// <summary>
        /// Zero orientation. While it is null, DataReceived updates only the latest quaternion and
        /// not the relative angles.
        /// </summary>
        private Quaternion? _initialQuaternion = null;
        /// <summary>
        /// Set by DataReceived. ConnectAndInitialize polls it to tell that the baud rate being
        /// probed works.
        /// </summary>
        private Quaternion? _latestQuaternion = null;
        private DateTime _latestQuaternionTime = DateTime.MinValue;
        /// <summary>
        /// Monitor locks are reentrant, so methods holding this lock can call SendCommand, which
        /// takes it again.
        /// </summary>
        private readonly object lockObject = new object();
        /// <summary>
        /// Windows used by LiveYawAlignment for the expected yaw and the measured yaw.
        /// </summary>
        private readonly SlidingStatistics _expectedYawStats = new SlidingStatistics(MaxSamples);
        private readonly SlidingStatistics _sensorYawStats = new SlidingStatistics(MaxSamples);
        private const float StabilityWindowSeconds = 0.8f;
        /// <summary>
        /// 0.8 × 1000 / 4 gives a window of 200 samples.
        /// </summary>
        private const int MaxSamples = (int)(StabilityWindowSeconds * 1000f / 4f);
        /// <summary>
        /// Standard deviation, in degrees, at which a stability factor in LiveYawAlignment bottoms
        /// out.
        /// </summary>
        private const float StabilityThresholdDeg = 0.2f;
        /// <summary>
        /// Expected-yaw magnitude, in degrees, at which the trust factor bottoms out.
        /// </summary>
        private const float TrustZoneThresholdDeg = 1f;
        /// <summary>
        /// Drift correction in degrees. DataReceived rotates yaw back by it when
        /// YawDriftCorrectionEnabled is set.
        /// </summary>
        private float _estimatedYawCorrection = 0f;
        private Vector3 _lastGravity;

        public event EventHandler<string> Log;

        public WitmotionImuReader(string portName)
        {
            _portName = portName;
        }

        /// <summary>
        /// Writes the frame FF AA cmd param 00. It then sleeps delayMs while still holding the
        /// lock, so no other command is written during that wait.
        /// </summary>
        private void SendCommand(byte cmd, byte param, int delayMs = 50)
        {
            lock (lockObject)
            {
                byte[] packet = {
                0xFF, // Header 1
                0xAA, // Header 2
                cmd,
                param,
                0x00  // Checksum placeholder
                };

                _serialPort.Write(packet, 0, packet.Length);
                Thread.Sleep(delayMs);
            }
        }

        /// <summary>
        /// Mount yaw offset in degrees. DataReceived rotates the relative orientation's frame by
        /// it, with the sign flipped for HorizontalStickerDown.
        /// </summary>
        public double YawOffset { get; set; }

        public void SetMountYawCorrection(double offsetYaw)
        {
            YawOffset = offsetYaw;
        }

        /// <summary>
        /// Same as SendCommand, but the caller gives all three trailing bytes.
        /// </summary>
        private void SendDummyCommand(byte cmd1, byte cmd2, byte cmd3, int delayMs = 50)
        {
            lock (lockObject)
            {
                byte[] packet = {
                0xFF, // Header 1
                0xAA, // Header 2
                cmd1,
                cmd2,
                cmd3
                };

                _serialPort.Write(packet, 0, packet.Length);
                Thread.Sleep(delayMs);
            }
        }

        /// <summary>
        /// Sends a 16-bit value low byte first. For example, 0x0208 (Angle | Quaternion) goes out
        /// as 08 02.
        /// </summary>
        private void SendCommand16(byte cmd, ushort value, int delayMs = 50)
        {
            lock (lockObject)
            {
                byte lowByte = (byte)(value & 0xFF);
                byte highByte = (byte)((value >> 8) & 0xFF);

                byte[] packet = {
                0xFF, // Header 1
                0xAA, // Header 2
                cmd,
                lowByte,
                highByte
            };

                _serialPort.Write(packet, 0, packet.Length);
                Thread.Sleep(delayMs);
            }
        }

        // The WIT spec recommends a few seconds of checks at least before starting timeout... However it seems unecessary, with 300ms seems instead to be like 5 times the average.
        public bool ConnectAndInitialize()
        {
            // Tries each listed rate, 115200 first, in up to two passes (18 attempts). For each
            // rate it reopens the port, asks for quaternion output at 100 Hz, and waits up to 300
            // ms in 30 ms steps for DataReceived to decode a frame. The lock is held throughout,
            // but DataReceived does not take it, so frames are still parsed during the wait.
            lock (lockObject)
            {
                const int maxRetries = 2;

                const int maxWaitMs = 300; // maximum time to wait for initialization
                const int delayPerWaitMs = 30; // delay between checks

                for (int retry = 0; retry < maxRetries; retry++)
                {
                    foreach (int rate in new int[] { 115200, 9600, 4800, 19200, 38400, 57600, 230400, 460800, 921600 })
                    {
                        try
                        {
                            try
                            {
                                // A failure while creating or opening the port ends the whole
                                // search with false instead of trying the next rate.
                                _serialPort = SHSerialPort.CreatePort(_portName, rate, false);
                                _serialPort.Parity = Parity.None;
                                _serialPort.DataBits = 8;
                                _serialPort.StopBits = StopBits.One;
                                _serialPort.DataReceived += SerialPort_DataReceived;
                                _serialPort.FreePort();
                                _serialPort.Open();
                            }
                            catch
                            {
                                _serialPort?.Dispose();
                                return false;
                            }
                            Log?.Invoke(this, "Trying baud rate: " + rate);

                            // These commands go out at the rate being probed, so only a device
                            // already at that rate can act on them and answer.
                            SetOutputMask(OutputMask.Quaternion);
                            SetReturnRate(ReturnRate.Hz100);

                            // Polling loop: check for updates up to maxWaitMs
                            _latestQuaternion = null;
                            // _latestQuaternion was cleared just above, so a value decoded at an
                            // earlier rate cannot count as success.
                            int waitTime = 0;
                            while (waitTime < maxWaitMs && !_latestQuaternion.HasValue)
                            {
                                Thread.Sleep(delayPerWaitMs);
                                waitTime += delayPerWaitMs;
                            }

                            if (_latestQuaternion != null)
                            {
                                Log?.Invoke(this, "Sensor initialized successfully.");
                                // The error handler is attached only once a working rate is found.
                                // It closes the port, which makes Initialized false.
                                _serialPort.ErrorReceived += SerialPort_ErrorReceived;
                                return true;
                            }

                            // If waiting did not yield data, close and retry on next rate
                            _serialPort.DataReceived -= SerialPort_DataReceived;
                            _serialPort.Close();
                        }
                        catch (Exception)
                        {
                            // Any other exception at this rate waits 30 ms and moves on to the
                            // next rate.
                            Thread.Sleep(delayPerWaitMs);
                        }
                    }
                }

                // If all retries fail
                _serialPort?.Dispose();
                _serialPort = null;
                return false;
            }
        }

        private void SerialPort_ErrorReceived(object sender, SHSerialErrorReceivedEventArgs e)
        {
            _serialPort?.Close();
        }

        /// <summary>
        /// True only while a port object exists and is open.
        /// </summary>
        public bool Initialized => _serialPort?.IsOpen == true;

        // personal recommendations
        public void ConfigureSession(
            ReturnRate targetReturnRateCode = ReturnRate.Hz100,
            BaudRate targetBaud = BaudRate.B115200,
            Bandwidth bandwidth = Bandwidth.Hz188)
        {
            // The baud rate is changed after the return rate and output mask. The bandwidth and
            // algorithm commands then go out at the new rate, which SetBaudRate has already
            // applied to the host port.
            lock (lockObject)
            {
                SetReturnRate(targetReturnRateCode);
                SetOutputMask(OutputMask.Angle | OutputMask.Quaternion);
                SetBaudRate(targetBaud);
                SetBandwidth(bandwidth);
                SetAlgorythm(Algorythm.NineAxis);
            }
        }

        public void SaveConfiguration()
        {
            // Command 0x00 with parameter 0x00, followed by a 200 ms wait. Every setter in this
            // class ends with this call.
            SendCommand(0x00, 0x00, 200);
        }

        public void RestoreFactoryDefaults()
        {
            // The same command with parameter 0x01, also followed by a 200 ms wait.
            SendCommand(0x00, 0x01, 200);
            Log?.Invoke(this, "Factory defaults restored.");
        }

        private void SetOutputMask(OutputMask mask)
        {
            SendCriticalSettingPrechange();
            SendCommand16(0x02, (ushort)mask);
            SaveConfiguration();
        }

        private void SetReturnRate(ReturnRate rateCode)
        {
            SendCriticalSettingPrechange();
            SendCommand(0x03, (byte)rateCode);
            SaveConfiguration();
        }

        private void SetBaudRate(BaudRate code)
        {
            lock (lockObject)
            {
                // Parsing is paused while the rate changes, so bytes arriving around the switch
                // are not fed to the frame parser.
                _serialPort.DataReceived -= SerialPort_DataReceived;

                SendCriticalSettingPrechange();
                // Witmotion Spec doesn't even mention you need two bytes, code+0; 
                //!\\ They didn't mention you need to send the command twice sonetimes three times!!!! 
                SendCommand(0x04, (byte)code);
                SaveConfiguration();
                SendCriticalSettingPrechange();
                SaveConfiguration();
                SaveConfiguration();

                // The host port is switched only after every command has gone out at the old rate.
                // From here both sides must match, or no frame will pass the checksum.
                _serialPort.BaudRate = _baudRates[((byte)code) - 1];

                _serialPort.DataReceived += SerialPort_DataReceived;
                Log?.Invoke(this, $"Baudrate set to {_serialPort.BaudRate}");
            }
        }

        private void SendCriticalSettingPrechange()
        {
            // Fixed frame sent before every setting write in this class.
            SendDummyCommand(0x69, 0x88, 0xb5);
        }

        public void SetBandwidth(Bandwidth bandwidth)
        {
            SendCriticalSettingPrechange();
            SendCommand(0x1F, (byte)bandwidth);
            Log?.Invoke(this, $"Bandwidth set to {bandwidth}");
            SaveConfiguration();
        }

        /// <summary>
        /// 0 when no port object exists.
        /// </summary>
        public int CurrentBaudRate => _serialPort?.BaudRate ?? 0;

        /// <summary>
        /// Null until SetMountingMode is first called.
        /// </summary>
        public WitmotionMountMode? MountMode { get; private set; }
        public Algorythm Algorythm { get; private set; }
        /// <summary>
        /// Falls back to the name given to the constructor when no port object exists.
        /// </summary>
        public string SerialPort => _serialPort?.PortName ?? _portName;

        public void SetMountingMode(WitmotionMountMode mode)
        {
            // An unchanged mode sends nothing to the device.
            if (MountMode == mode)
                return;

            lock (lockObject)
            {
                MountMode = mode;
                SendCriticalSettingPrechange();
                // HorizontalStickerDown is sent as Horizontal (0x00). The reversal is applied in
                // DataReceived by negating yaw offset, yaw and roll.
                SendCommand(0x23, (byte)(mode == WitmotionMountMode.HorizontalStickerDown ? WitmotionMountMode.Horizontal : mode));
                Log?.Invoke(this, $"Mounting mode set to {mode}");
                SaveConfiguration();
            }
        }

        public void SetAlgorythm(Algorythm algorythm)
        {
            lock (lockObject)
            {
                Algorythm = algorythm;
                SendCriticalSettingPrechange();
                SendCommand(0x24, (byte)algorythm);
                Log?.Invoke(this, $"Algorythm mode set to {algorythm}");
                SaveConfiguration();
            }
        }

        public void CalibrateFlat()
        {
            lock (lockObject)
            {
                SendCriticalSettingPrechange();
                // Command 0x01 with parameter 0x00. The drift estimate is reset to zero
                // afterwards.
                SendCommand(0x01, 0x00);
                Log?.Invoke(this, "Sensor calibrated.");
                SaveConfiguration();
                _estimatedYawCorrection = 0;
            }
            _estimatedYawCorrection = 0;
        }

        public void CaptureZeroOrientation(int sampleCount = 1)
        {
            // Reads the latest quaternion sampleCount times, 10 ms apart, and averages the
            // readings into the zero orientation.
            int delayMs = 10;
            var samples = new System.Collections.Generic.List<Quaternion>();
            for (int i = 0; i < sampleCount; i++)
            {
                samples.Add(_latestQuaternion ?? default(Quaternion));
                Thread.Sleep(delayMs);
            }

            _initialQuaternion = AverageQuaternions(samples);
            Log?.Invoke(this, $"Initial orientation averaged over {sampleCount} samples.");
        }

        private void SerialPort_DataReceived(object sender, SHSerialDataReceivedEventArgs e)
        {
            // Runs on the port's event thread and does not take lockObject.
            ISerialPort sp = sender as ISerialPort;

            int count = sp.BytesToRead;
            byte[] newData = new byte[count];
            sp.Read(newData, 0, count);

            // New bytes are appended to the leftover buffer before scanning.
            byte[] combined = new byte[_buffer.Length + newData.Length];
            Buffer.BlockCopy(_buffer, 0, combined, 0, _buffer.Length);
            Buffer.BlockCopy(newData, 0, combined, _buffer.Length, newData.Length);
            _buffer = combined;

            int index = 0;
            // A frame is 11 bytes: 0x55, a type id, eight data bytes and a checksum. On a bad
            // header or checksum the scan moves on one byte to resynchronise. For example, 25
            // buffered bytes holding two frames end with index 22, and the last 3 bytes are kept.
            while ((_buffer.Length - index) >= 11)
            {
                if (_buffer[index] == 0x55 && IsValidChecksum(_buffer, index))
                {
                    byte id = _buffer[index + 1];

                    if (id == 0x59)
                    {
                        // Each component is an Int16 scaled by 1/32768 into about [-1, 1). The
                        // frame order is W, X, Y, Z, while the Quaternion constructor takes W
                        // last.
                        float q0 = BitConverter.ToInt16(_buffer, index + 2) / 32768f;
                        float q1 = BitConverter.ToInt16(_buffer, index + 4) / 32768f;
                        float q2 = BitConverter.ToInt16(_buffer, index + 6) / 32768f;
                        float q3 = BitConverter.ToInt16(_buffer, index + 8) / 32768f;

                        _latestQuaternion = new Quaternion(q1, q2, q3, q0);
                        _latestQuaternionTime = DateTime.UtcNow;
                        // -1 for the HorizontalStickerDown mount, which negates the yaw offset,
                        // yaw and roll.
                        int yawDirection = MountMode == WitmotionMountMode.HorizontalStickerDown ? -1 : 1;

                        if (_initialQuaternion != null)
                        {
                            // qOff is a yaw-only rotation by the mount offset, and conjugating
                            // with it expresses the rotation in a frame turned by that offset. The
                            // drift correction is pre-multiplied as a yaw rotation; multiplying
                            // its angle by 0 when disabled turns it into the identity.
                            Quaternion qOff = QuaternionFromYaw((float)YawOffset * yawDirection);

                            // Relative rotation from the captured zero orientation.
                            Quaternion relative = Quaternion.Inverse(_initialQuaternion.Value) * _latestQuaternion.Value;

                            // Apply correction in the sensor frame.
                            Quaternion corrected = QuaternionFromYaw(-_estimatedYawCorrection * (YawDriftCorrectionEnabled ? 1 : 0)) * relative;

                            //  for NED/Y-flipped.
                            Quaternion correctedDevice = Quaternion.Inverse(qOff) * corrected * qOff;

                            ToEulerAngles(correctedDevice, out float yaw, out float pitch, out float roll);
                            RelativeYaw = NormalizeAngle(yaw) * yawDirection;
                            RelativePitch = pitch;
                            // Roll is negated for the sticker-down mount, the same as yaw.
                            RelativeRoll = roll * (MountMode == WitmotionMountMode.HorizontalStickerDown ? -1 : 1);

                            // Uses neither the drift correction nor the mount offset.
                            Quaternion uncorrected = Quaternion.Inverse(_initialQuaternion.Value) * _latestQuaternion.Value;
                            ToEulerAngles(uncorrected, out float yawU, out float pitchU, out float rollU);
                            UncorrectedRelativeYaw = NormalizeAngle(yawU) * yawDirection;
                            UncorrectedRelativePitch = pitchU;
                            UncorrectedRelativeRoll = rollU * yawDirection;
                        }
                    }
                    else if (id == 0x51)
                    {
                        // Acceleration Int16 values are scaled to ±16 and only stored in
                        // _lastGravity.
                        float ax = BitConverter.ToInt16(_buffer, index + 2) / 32768f * 16f;
                        float ay = BitConverter.ToInt16(_buffer, index + 4) / 32768f * 16f;
                        float az = BitConverter.ToInt16(_buffer, index + 6) / 32768f * 16f;

                        _lastGravity = new Vector3(ax, ay, az);
                    }

                    // A valid frame with any other id is skipped whole.
                    index += 11;
                }
                else
                {
                    index += 1;
                }
            }

            // Unscanned bytes (fewer than 11, including any partial frame) are kept for the next
            // event.
            byte[] remaining = new byte[_buffer.Length - index];
            Buffer.BlockCopy(_buffer, index, remaining, 0, remaining.Length);
            _buffer = remaining;
        }

        private bool IsValidChecksum(byte[] data, int offset)
        {
            // Byte addition wraps, so this is the sum of the first ten bytes modulo 256.
            byte sum = 0;
            for (int i = 0; i < 10; i++)
                sum += data[offset + i];
            return sum == data[offset + 10];
        }

        /// <summary>
        /// Uses the Z-Y-X (yaw, pitch, roll) conversion formulas and returns degrees.
        /// </summary>
        private void ToEulerAngles(Quaternion q, out float yaw, out float pitch, out float roll)
        {
            // NED: roll (X) = right ear toward shoulder, pitch (Y) = nose down, yaw (Z) = down
            float sinr_cosp = 2 * (q.W * q.X + q.Y * q.Z);
            float cosr_cosp = 1 - 2 * (q.X * q.X + q.Y * q.Y);
            roll = (float)(Math.Atan2(sinr_cosp, cosr_cosp) * 180.0 / Math.PI);

            float sinp = 2 * (q.W * q.Y - q.Z * q.X);
            // Rounding can push sinp slightly past ±1, where Asin would give NaN, so pitch is
            // pinned to ±90.
            if (sinp >= 1)
                pitch = 90;
            else if (sinp <= -1)
                pitch = -90;
            else
                pitch = (float)(Math.Asin(sinp) * 180.0 / Math.PI);

            float siny_cosp = 2 * (q.W * q.Z + q.X * q.Y);
            float cosy_cosp = 1 - 2 * (q.Y * q.Y + q.Z * q.Z);
            yaw = (float)(Math.Atan2(siny_cosp, cosy_cosp) * 180.0 / Math.PI);
        }

        private float NormalizeAngle(float angle)
        {
            // C# % keeps the sign of the dividend, and the two checks bring the result into [-180,
            // 180]. For example, 370 gives 10, and -190 gives 170.
            angle %= 360;
            if (angle > 180) angle -= 360;
            if (angle < -180) angle += 360;
            return angle;
        }

        private Quaternion QuaternionFromEuler(float yaw, float pitch, float roll)
        {
            // Converts degrees to radians, then forms the half-angle products in yaw-pitch-roll
            // order. The result is built as X, Y, Z, W.
            yaw *= (float)(Math.PI / 180.0);
            pitch *= (float)(Math.PI / 180.0);
            roll *= (float)(Math.PI / 180.0);

            float cy = (float)Math.Cos(yaw * 0.5);
            float sy = (float)Math.Sin(yaw * 0.5);
            float cp = (float)Math.Cos(pitch * 0.5);
            float sp = (float)Math.Sin(pitch * 0.5);
            float cr = (float)Math.Cos(roll * 0.5);
            float sr = (float)Math.Sin(roll * 0.5);

            return new Quaternion(
                sr * cp * cy - cr * sp * sy,
                cr * sp * cy + sr * cp * sy,
                cr * cp * sy - sr * sp * cy,
                cr * cp * cy + sr * sp * sy
            );
        }

        // Yaw-only quaternion: same math as QuaternionFromEuler(yaw, 0f, 0f)
        // i.e. cos(yaw/2) = qw, sin(yaw/2) = qz (with X=Y=0)
        private Quaternion QuaternionFromYaw(float yawDeg)
        {
            // Example: 90° gives a 45° half-angle, so qz = qw ≈ 0.707.
            float halfYawRad = yawDeg * (float)(Math.PI / 180.0) * 0.5f;
            float qw = (float)Math.Cos(halfYawRad);
            float qz = (float)Math.Sin(halfYawRad);

            return new Quaternion(0f, 0f, qz, qw);
        }

        /// <summary>
        /// Works from the rotation since the zero capture. The transformed axis is projected onto
        /// its Y and X components, and alpha is their angle with the first flipped by the roll
        /// sign. The result is (alpha − 270) × sign, normalized. Example: sign +1 with the axis
        /// along world X gives alpha 0, then −270, returned as 90. Returns null without a zero or a
        /// reading, and 0 when the axis lies almost along world Z.
        /// </summary>
        public double? EstimateYawCorrectionFromRightRoll(float rollDegrees)
        {
            if (_initialQuaternion == null || _latestQuaternion == null)
                return null;

            Quaternion relative = Quaternion.Inverse(_initialQuaternion.Value) * _latestQuaternion.Value;
            float rightRollSign = rollDegrees >= 0f ? 1f : -1f;

            Vector3 sensorRight = Vector3.Transform(Vector3.UnitZ, relative); // NED X axis in NED world frame

            var roll = new Vector2(sensorRight.Y, sensorRight.X);
            if (roll.LengthSquared() < 0.000001f)
            {
                return 0;
            }
            roll = Vector2.Normalize(roll);

            float angleRad = rightRollSign * roll.X;
            float angleHorz = roll.Y;

            double alpha = ((Math.Atan2(angleRad, angleHorz)) * 180.0 / Math.PI);

            var correction = -(-alpha + 180 + 90) * rightRollSign;

            return NormalizeAngle((float)correction); // -alpha + 180 + 90 for normalization
        }


        private Quaternion AverageQuaternions(System.Collections.Generic.List<Quaternion> quaternions)
        {
            if (quaternions.Count == 0)
                return Quaternion.Identity;

            Quaternion reference = quaternions[0];

            float x = 0, y = 0, z = 0, w = 0;

            foreach (Quaternion q in quaternions)
            {
                // q and -q are the same rotation, so each sample is sign-aligned with the first
                // before summing; otherwise opposite signs would cancel. The normalized sum
                // approximates the mean rotation for closely spaced samples.
                Quaternion qAligned = Quaternion.Dot(reference, q) < 0 ?
                    new Quaternion(-q.X, -q.Y, -q.Z, -q.W) : q;

                x += qAligned.X;
                y += qAligned.Y;
                z += qAligned.Z;
                w += qAligned.W;
            }

            float mag = (float)Math.Sqrt(x * x + y * y + z * z + w * w);

            return new Quaternion(x / mag, y / mag, z / mag, w / mag);
        }

        public void Dispose()
        {
            _serialPort?.Dispose();
        }

        public Quaternion GetZeroQuaternion()
        {
            // Identity when no zero has been captured or set.
            return _initialQuaternion ?? Quaternion.Identity;
        }

        public void SetZeroQuaternion(Quaternion zeroOrientation)
        {
            // DataReceived uses the new zero from the next quaternion frame on.
            _initialQuaternion = zeroOrientation;
        }

        /// <summary>
        /// Population standard deviation of the values after wrapping each into [-180, 180],
        /// clamped at zero before the square root.
        /// </summary>
        private float ComputeStdDev(System.Collections.Generic.IEnumerable<float> values)
        {
            // Compute mean
            float sum = 0f;
            float sumSq = 0f;
            int count = 0;

            foreach (var v in values)
            {
                float dV = NormalizeAngle(v); // allow just yaw for near horizontal spin
                sum += dV;
                sumSq += dV * dV;

                count++;
            }

            if (count == 0) return 0f;

            float mean = sum / count;
            return (float)Math.Sqrt(Math.Max(sumSq / count - mean * mean, 0f));
        }

        /// <summary>
        /// Nudges _estimatedYawCorrection so that measured yaw minus the correction moves toward
        /// expectedYawDeg. The sensor window starts filling only once the expected window holds 200
        /// samples, so corrections begin on the 399th call. Trust is the product of three cosine
        /// factors, each running from 1 down to about zero.
        /// </summary>
        public void LiveYawAlignment(float expectedYawDeg, float dtSeconds)
        {
            if (_initialQuaternion == null || _latestQuaternion == null)
            {
                return;
            }

            if (!YawDriftCorrectionEnabled)
            {
                return;
            }

            _expectedYawStats.AddSample(expectedYawDeg);

            if (_expectedYawStats.Count < MaxSamples)
            {
                return;
            }


            // Example: an expected yaw of 0.5° gives cos(0.5 · π/2) ≈ 0.71, and 1° or more drives
            // the factor to about zero.
            float dExpectedYawPassAll = (float)Math.Cos(Math.Min(Math.Abs(NormalizeAngle(expectedYawDeg)) / TrustZoneThresholdDeg, 1f) * Math.PI / 2);
            // Same shape applied to the window's spread: a 0.1° standard deviation gives about
            // 0.71, and 0.2° or more gives about zero.
            float dExpectedYawTrust = (float)Math.Cos(Math.Min(_expectedYawStats.StandardDeviation / StabilityThresholdDeg, 1f) * Math.PI / 2);

            Quaternion qOff = QuaternionFromYaw((float)YawOffset);
            // Measured yaw includes the mount offset but not the drift correction, so the
            // correction is subtracted explicitly below.
            Quaternion adjusted = Quaternion.Inverse(qOff) * Quaternion.Inverse(_initialQuaternion.Value) * _latestQuaternion.Value * qOff;

            ToEulerAngles(adjusted, out float yaw, out _, out float _);

            _sensorYawStats.AddSample(yaw);

            if (_sensorYawStats.Count < MaxSamples)
            {
                return;
            }

            float dYawTrust = (float)Math.Cos(Math.Min(_sensorYawStats.StandardDeviation / StabilityThresholdDeg, 1f) * Math.PI / 2);

            var adjustmentTrust = dExpectedYawPassAll * dExpectedYawTrust * dYawTrust;
            if (adjustmentTrust <= 0)
            {
                return;
            }

            // A positive error means the corrected yaw is ahead of the expected value, so the
            // correction grows.
            var errorDeg = NormalizeAngle(yaw - _estimatedYawCorrection - expectedYawDeg);

            var maxDegPerSec = 0.25f;
            var adjustmentRate = maxDegPerSec * adjustmentTrust;

            // errorDeg × rate is clamped to ±rate and then scaled by dt. Example: with full trust,
            // rate is 0.25; an error of 2° gives 0.5, clamped to 0.25, times 0.01 s = 0.0025°. An
            // error of 0.4° gives 0.1 × 0.01 = 0.001°.
            var correctionStep = Math.Max(Math.Min(adjustmentRate, (errorDeg * adjustmentRate)), -adjustmentRate) * dtSeconds;

            _estimatedYawCorrection += correctionStep; // adjust toward target yaw
        }

        /// <summary>
        /// Overwrites the drift estimate, for example with a value earlier read from
        /// EstimatedYawDrift.
        /// </summary>
        public void SetCurrentDrift(float yawDrift)
        {
            _estimatedYawCorrection = yawDrift;
        }

        public float EstimatedYawDrift => _estimatedYawCorrection;
        /// <summary>
        /// When false, DataReceived ignores the drift estimate and LiveYawAlignment returns without
        /// changing it.
        /// </summary>
        public bool YawDriftCorrectionEnabled { get; set; } = false;
    }
}
