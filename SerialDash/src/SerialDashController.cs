using ArqSerialLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;

namespace SerialDash
{
    /// <summary>
    /// Drives one Arduino dashboard over an ArqSerial link. Every command goes out as
    /// PROTOCOL_COMMAND_HEADER, the command byte and its arguments; a command that answers is read
    /// back on the same link, since ArqSerial flushes and waits for the acks before reading.
    /// </summary>
    public class SerialDashController
    {
        /// <summary>
        /// Asked of every listener before a port is scanned for a dash; any of them may mark the
        /// port busy and say why.
        /// </summary>
        public class ScanArgs : EventArgs
        {
            public ScanArgs(string comPort)
            {
                ComPort = comPort;
            }

            public string ComPort { get; }
            public bool PortIsBusy { get; set; }
            public string BusyReason { get; set; }

            private TaltaZa.Serial.SerialPortDescription serialPortDescription;

            /// <summary>
            /// The port's USB description (VID/PID), looked up once; null when the port is not listed.
            /// </summary>
            public TaltaZa.Serial.SerialPortDescription SerialPortDescription => serialPortDescription ??
                (serialPortDescription = TaltaZa.Serial.SerialPortDescriptionHelper.GetSerialPorts().FirstOrDefault(i => string.Equals(i.PortName, ComPort, StringComparison.OrdinalIgnoreCase)));
        }

        public enum EncoderDirection
        {
            CounterClockwise = 0,
            Clockwise = 1
        }

        public delegate void TM1638ButtonChangedDelegate(int screen, Buttons button, bool status);
        public delegate void NamedButtonChangedDelegate(string name, bool status);
        public delegate void EncoderPositionChangedDelegate(string encoderId, EncoderDirection direction);

        /// <summary>
        /// A button of a TM1638 module changed; screen is the module index.
        /// </summary>
        public event TM1638ButtonChangedDelegate TM1638_ButtonChanged;

        /// <summary>
        /// An additional button changed; its name is its number, from 1.
        /// </summary>
        public event NamedButtonChangedDelegate AdditionalButtonChanged;

        /// <summary>
        /// Baud rates the dash firmware can run at; DashSettings.speedLevel indexes this list.
        /// </summary>
        private static readonly int[] SpeedModes = { 19200, 38400, 57600, 115200, 230400, 250000, 500000, 1000000 };

        public static List<int> GetSpeedModes() => SpeedModes.ToList();

        private readonly ArqSerial serial;
        private readonly Stopwatch refreshWatch = new Stopwatch();
        private int sentSinceLastRefresh;
        private byte[] lastButtons = new byte[0];
        private byte[] lastAdditionalButtons = new byte[0];

        private string[] texts = new string[0];
        private bool[] invertedScreens = new bool[0];
        private LedColor[,] ledColors = new LedColor[0, 8];
        private Color[] rgbLeds = new Color[0];
        private List<Color> rgbMatrix;
        private int[] intensities = new int[0];
        private byte[] motors = new byte[0];

        /// <summary>
        /// The 8x8 gear matrix, sent when the dash has one.
        /// </summary>
        public GearMatrix GearMatrix { get; } = new GearMatrix();

        public DashSettings Settings { get; }
        public DeviceDetails ConnectedDevice { get; private set; }

        public bool IsConnected => ConnectedDevice != null && serial.IsOpen;

        public int Boost { get; set; }
        public int Rpm { get; set; }
        public int TachCylinders { get; set; } = 1;
        public List<TachCalibrationPoint> TachCalibrationPoints { get; set; } = new List<TachCalibrationPoint>();

        /// <summary>
        /// Text sent with PROTOCOL_COMMAND_USERPROTOCOL after each update; null sends nothing.
        /// </summary>
        public string UserProtocolMessage { get; set; }

        /// <summary>
        /// What each graphical LCD (Nokia or OLED) shows; a null slot is left as it is.
        /// </summary>
        public LcdData[] GraphLcdData { get; private set; } = new LcdData[0];

        public SerialDashController(DashSettings settings, ArqSerial serial)
        {
            this.Settings = settings;
            this.serial = serial;
        }

        /// <summary>
        /// Opens the link, greets the dash and reads what it has. Returns false, with the link
        /// closed, when the dash does not answer.
        /// </summary>
        public bool Connect()
        {
            try
            {
                serial.Open();
                Command(DashProtocol.PROTOCOL_COMMAND_HELLO);

                var device = new DeviceDetails();
                device.Features = Query(DashProtocol.PROTOCOL_COMMAND_GETFEATURES).ReadLineAnswer();
                device.ConnectedModel = device.Features.Length > 0 ? device.Features[0] : '\0';
                if (device.ContainsFeature((char)DashProtocol.PROTOCOL_COMMAND_EXPANDED))
                {
                    device.ExpandedFeatures = Query(DashProtocol.PROTOCOL_COMMAND_EXPANDED).ReadLineAnswer()
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(i => i.Trim()).ToList();
                }
                device.DeviceName = Query(DashProtocol.PROTOCOL_COMMAND_GETDEVICENAME).ReadFixedAnswer(20);
                device.UniqueId = Query(DashProtocol.PROTOCOL_COMMAND_GETUNIQUEID).ReadFixedAnswer(20);
                device.TM1638ModulesCount = Query(DashProtocol.PROTOCOL_COMMAND_MODULECOUNT).ReadByteAnswer();
                device.SimpleModuleCount = Query(DashProtocol.PROTOCOL_COMMAND_SIMPLEMODULECOUNT).ReadByteAnswer();
                device.RGBLedsCount = Query(DashProtocol.PROTOCOL_COMMAND_RGBLEDCOUNT).ReadByteAnswer();
                device.AdditionalButtonsCount = Query(DashProtocol.PROTOCOL_COMMAND_ADDITIONALBUTTONSCOUNT).ReadByteAnswer();
                if (device.ContainsFeature((char)DashProtocol.PROTOCOL_COMMAND_NOKIALCD))
                {
                    device.GLCDCount = Query(DashProtocol.PROTOCOL_COMMAND_NOKIALCD, DashProtocol.PROTOCOL_COMMAND_NOKIALCD_COUNT).ReadByteAnswer();
                    device.OLEDCount = Query(DashProtocol.PROTOCOL_COMMAND_NOKIALCD, DashProtocol.PROTOCOL_COMMAND_NOKIALCD_COUNTOLED).ReadByteAnswer();
                }
                if (device.ContainsFeature((char)DashProtocol.PROTOCOL_COMMAND_MOTORS))
                {
                    device.MotorsCount = Query(DashProtocol.PROTOCOL_COMMAND_MOTORS, DashProtocol.PROTOCOL_COMMAND_MOTORS_COUNT).ReadByteAnswer();
                }

                device.PortName = serial.PortName;
                device.CurrentBaudRate = serial.BaudRate;
                device.MaxAheadDatagrams = serial.MaxAheadDatagrams;
                device.DatagramMaxLength = serial.DatagramMaxLength;
                device.HasPerformanceStatistics = true;
                device.InUse = true;

                int screens = device.TM1638ModulesCount + device.SimpleModuleCount;
                texts = new string[screens];
                invertedScreens = new bool[screens];
                intensities = Enumerable.Repeat(7, screens).ToArray();
                motors = new byte[device.MotorsCount];
                ledColors = new LedColor[device.TM1638ModulesCount, 8];
                for (int m = 0; m < device.TM1638ModulesCount; m++)
                    for (int l = 0; l < 8; l++)
                        ledColors[m, l] = LedColor.Off;
                rgbLeds = Enumerable.Repeat(Color.Black, device.RGBLedsCount).ToArray();
                GraphLcdData = new LcdData[device.GLCDCount];
                lastButtons = new byte[device.TM1638ModulesCount];
                lastAdditionalButtons = new byte[(device.AdditionalButtonsCount + 7) / 8];

                ConnectedDevice = device;
                Settings.ConnectedDevice = device;
                Settings.Controller = this;
                refreshWatch.Restart();
                return true;
            }
            catch (Exception e)
            {
                SimHub.Logging.Current.Info("Arduino dash on " + serial.PortName + " did not answer: " + e.Message);
                try { serial.Close(); } catch { }
                return false;
            }
        }

        /// <summary>
        /// Text shown on a 7-segment screen (TM1638 modules first, then simple modules).
        /// </summary>
        public void SetText(int screen, string text)
        {
            if (screen >= 0 && screen < texts.Length)
                texts[screen] = text;
        }

        /// <summary>
        /// Shows the screen's text turned by half a turn, for a module mounted upside down.
        /// </summary>
        public void SetInvertedScreen(int screen, bool inverted)
        {
            if (screen >= 0 && screen < invertedScreens.Length)
                invertedScreens[screen] = inverted;
        }

        /// <summary>
        /// Brightness (0..7) of a display module.
        /// </summary>
        public void SetIntensity(int screen, int intensity)
        {
            if (screen >= 0 && screen < intensities.Length)
                intensities[screen] = intensity;
        }

        /// <summary>
        /// Value (0..255) of a motor, sent with the next update.
        /// </summary>
        public void SetMotor(int motor, int value)
        {
            if (motor >= 0 && motor < motors.Length)
                motors[motor] = (byte)Math.Max(0, Math.Min(255, value));
        }

        public void SetLedColor(int module, int led, LedColor color)
        {
            if (module >= 0 && module < ledColors.GetLength(0) && led >= 0 && led < 8)
                ledColors[module, led] = color;
        }

        public void SetRGBLedColor(int index, Color color)
        {
            if (index >= 0 && index < rgbLeds.Length)
                rgbLeds[index] = color;
        }

        /// <summary>
        /// Colours of the RGB led matrix, one a led, sent with the next update when the dash has
        /// one.
        /// </summary>
        public void SetRgbMatrixContent(List<Color> colors)
        {
            rgbMatrix = colors;
        }

        /// <summary>
        /// Sends the whole dash state, the user protocol message and the custom message, then reads
        /// the buttons when the settings ask for it. A fake send writes nothing and only keeps the
        /// statistics going.
        /// </summary>
        public void Send(byte[] customMessage, bool fakeSend)
        {
            if (!fakeSend && IsConnected)
            {
                var device = ConnectedDevice;
                for (int screen = 0; screen < texts.Length; screen++)
                {
                    var frame = new List<byte> { DashProtocol.PROTOCOL_COMMAND_HEADER, DashProtocol.PROTOCOL_COMMAND_SENDTEXT, (byte)screen };
                    frame.AddRange(getDataFromDefaultFont(texts[screen] ?? "", invertedScreens[screen]));
                    byte red = 0, green = 0;
                    if (screen < device.TM1638ModulesCount)
                    {
                        for (int l = 0; l < 8; l++)
                        {
                            var c = ledColors[screen, l];
                            if (c == LedColor.Red || c == LedColor.Yellow) red |= (byte)(1 << l);
                            if (c == LedColor.Green || c == LedColor.Yellow) green |= (byte)(1 << l);
                        }
                    }
                    frame.Add(red);
                    frame.Add(green);
                    serial.Write(frame.ToArray());
                }

                if (rgbLeds.Length > 0)
                {
                    var frame = new List<byte> { DashProtocol.PROTOCOL_COMMAND_HEADER, DashProtocol.PROTOCOL_COMMAND_SENDRGB };
                    foreach (var c in rgbLeds)
                    {
                        frame.Add(c.R);
                        frame.Add(c.G);
                        frame.Add(c.B);
                    }
                    serial.Write(frame.ToArray());
                }

                var matrix = rgbMatrix;
                if (matrix != null && device.HasRGBMatrix)
                {
                    var frame = new List<byte> { DashProtocol.PROTOCOL_COMMAND_HEADER, DashProtocol.PROTOCOL_COMMAND_SENDMATRIXRGB };
                    foreach (var c in matrix)
                    {
                        frame.Add(c.R);
                        frame.Add(c.G);
                        frame.Add(c.B);
                    }
                    serial.Write(frame.ToArray());
                }

                if (device.HasGearMatrix > 0)
                {
                    var frame = new List<byte> { DashProtocol.PROTOCOL_COMMAND_HEADER, DashProtocol.PROTOCOL_COMMAND_SENDLEDMATRIX, (byte)GearMatrix.Rotations, (byte)GearMatrix.Intensity };
                    frame.AddRange(GearMatrix.GetRows());
                    serial.Write(frame.ToArray());
                }

                if (motors.Length > 0)
                {
                    var frame = new List<byte> { DashProtocol.PROTOCOL_COMMAND_HEADER, DashProtocol.PROTOCOL_COMMAND_MOTORS, DashProtocol.PROTOCOL_COMMAND_MOTORS_SENDDATA };
                    frame.AddRange(motors);
                    serial.Write(frame.ToArray());
                }

                if (device.HasBoost > 0)
                {
                    serial.Write(DashProtocol.PROTOCOL_COMMAND_HEADER, DashProtocol.PROTOCOL_COMMAND_BOOST, (byte)Math.Max(0, Math.Min(255, Boost)));
                }

                if (device.HasTacho > 0)
                {
                    int delta = GetTachDelta(Rpm);
                    serial.Write(DashProtocol.PROTOCOL_COMMAND_HEADER, DashProtocol.PROTOCOL_COMMAND_TACHIMETER, (byte)(delta >> 8), (byte)delta, (byte)Math.Max(1, Math.Min(255, TachCylinders)));
                }

                for (int index = 0; index < GraphLcdData.Length; index++)
                {
                    var lcd = GraphLcdData[index];
                    if (lcd == null) continue;
                    SendLcdCommand(index, DashProtocol.PROTOCOL_COMMAND_NOKIALCD_CLEAR);
                    foreach (var item in lcd.RenderData.ToList())
                    {
                        item.Write(this, index);
                    }
                    SendLcdCommand(index, DashProtocol.PROTOCOL_COMMAND_NOKIALCD_DISPLAY);
                }

                if (UserProtocolMessage != null)
                {
                    serial.Write(DashProtocol.PROTOCOL_COMMAND_HEADER, DashProtocol.PROTOCOL_COMMAND_USERPROTOCOL);
                    serial.WriteLine(UserProtocolMessage);
                }

                if (customMessage != null && customMessage.Length > 0)
                {
                    serial.Write(customMessage);
                }

                serial.Flush();

                if (Settings.readButtons && (lastButtons.Length > 0 || lastAdditionalButtons.Length > 0))
                {
                    ReadButtons();
                }

                device.SentDatagramsCount = serial.SentDatagramsCount;
                device.ReceivedDatagramsCount = serial.ReceivedDatagramsCount;
                device.FailedDatagramsCount = serial.FailedDatagramsCount;
                device.ReemitedDatagramsCount = serial.ReemitedDatagramsCount;
                device.ReemitedDatagramsDueToWait = serial.ReemitedDatagramsDueToWait;
            }

            sentSinceLastRefresh++;
            if (refreshWatch.ElapsedMilliseconds >= 1000)
            {
                if (ConnectedDevice != null)
                    ConnectedDevice.RefreshPerSecond = sentSinceLastRefresh * 1000.0 / refreshWatch.ElapsedMilliseconds;
                sentSinceLastRefresh = 0;
                refreshWatch.Restart();
            }
        }

        /// <summary>
        /// Writes one graphical LCD command for the LCD at index (header, 'K', the sub-command, the
        /// index, its arguments); used by the ILcdRenderItem implementations.
        /// </summary>
        public void SendLcdCommand(int index, byte command, params byte[] arguments)
        {
            var frame = new List<byte> { DashProtocol.PROTOCOL_COMMAND_HEADER, DashProtocol.PROTOCOL_COMMAND_NOKIALCD, command, (byte)index };
            frame.AddRange(arguments);
            serial.Write(frame.ToArray());
        }

        /// <summary>
        /// The dash answers PROTOCOL_COMMAND_GETBUTTONS with one byte per TM1638 module (one bit a
        /// button), then the additional buttons, eight to a byte.
        /// </summary>
        private void ReadButtons()
        {
            Command(DashProtocol.PROTOCOL_COMMAND_GETBUTTONS);
            for (int module = 0; module < lastButtons.Length; module++)
            {
                byte state = serial.ReadByte();
                byte changed = (byte)(state ^ lastButtons[module]);
                lastButtons[module] = state;
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((changed & (1 << bit)) != 0)
                        TM1638_ButtonChanged?.Invoke(module, (Buttons)(1 << bit), (state & (1 << bit)) != 0);
                }
            }

            for (int b = 0; b < lastAdditionalButtons.Length; b++)
            {
                byte state = serial.ReadByte();
                byte changed = (byte)(state ^ lastAdditionalButtons[b]);
                lastAdditionalButtons[b] = state;
                for (int bit = 0; bit < 8 && b * 8 + bit < ConnectedDevice.AdditionalButtonsCount; bit++)
                {
                    if ((changed & (1 << bit)) != 0)
                        AdditionalButtonChanged?.Invoke((b * 8 + bit + 1).ToString(), (state & (1 << bit)) != 0);
                }
            }
        }

        /// <summary>
        /// Maps an RPM onto the tachometer's delta through the calibration marks: linear between
        /// the two marks around it, from 0 below the first one, and held at the last one above it.
        /// Without marks the RPM is sent as it is.
        /// </summary>
        public int GetTachDelta(int rpm)
        {
            var points = (TachCalibrationPoints ?? new List<TachCalibrationPoint>()).OrderBy(i => i.RPM).ToList();
            if (points.Count == 0)
                return Math.Max(0, Math.Min(ushort.MaxValue, rpm));

            var previous = new TachCalibrationPoint();
            foreach (var point in points)
            {
                if (rpm <= point.RPM)
                {
                    if (point.RPM == previous.RPM)
                        return point.Delta;
                    double ratio = (double)(rpm - previous.RPM) / (point.RPM - previous.RPM);
                    return Math.Max(0, (int)Math.Round(previous.Delta + ratio * (point.Delta - previous.Delta)));
                }
                previous = point;
            }
            return points.Last().Delta;
        }

        public void End()
        {
            try
            {
                serial.Close();
            }
            catch { }
            if (ConnectedDevice != null)
                ConnectedDevice.InUse = false;
            if (Settings.Controller == this)
                Settings.Controller = null;
        }

        private void Command(params byte[] command)
        {
            serial.Write(new[] { DashProtocol.PROTOCOL_COMMAND_HEADER }.Concat(command).ToArray());
        }

        private Answer Query(params byte[] command)
        {
            Command(command);
            return new Answer(serial);
        }

        /// <summary>
        /// Reads the answer of the command just written.
        /// </summary>
        private struct Answer
        {
            private readonly ArqSerial serial;

            public Answer(ArqSerial serial)
            {
                this.serial = serial;
            }

            public string ReadLineAnswer() => serial.ReadLine().TrimEnd('\r');

            public byte ReadByteAnswer() => serial.ReadByte();

            /// <summary>
            /// A fixed-size text padded with spaces.
            /// </summary>
            public string ReadFixedAnswer(int length)
            {
                var sb = new StringBuilder();
                for (int i = 0; i < length; i++)
                    sb.Append(serial.ReadChar());
                return sb.ToString().Trim(' ', '\0');
            }
        }

        #region 7-segment font

        /// <summary>
        /// Segment bits: 0 top, 1 top right, 2 bottom right, 3 bottom, 4 bottom left, 5 top left,
        /// 6 middle, 7 the point.
        /// </summary>
        private static readonly Dictionary<char, byte> DefaultFont = new Dictionary<char, byte>
        {
            { ' ', 0x00 }, { '0', 0x3F }, { '1', 0x06 }, { '2', 0x5B }, { '3', 0x4F }, { '4', 0x66 },
            { '5', 0x6D }, { '6', 0x7D }, { '7', 0x07 }, { '8', 0x7F }, { '9', 0x6F },
            { 'A', 0x77 }, { 'b', 0x7C }, { 'C', 0x39 }, { 'c', 0x58 }, { 'd', 0x5E }, { 'E', 0x79 },
            { 'F', 0x71 }, { 'G', 0x3D }, { 'H', 0x76 }, { 'h', 0x74 }, { 'I', 0x30 }, { 'i', 0x10 },
            { 'J', 0x1E }, { 'L', 0x38 }, { 'n', 0x54 }, { 'N', 0x37 }, { 'O', 0x3F }, { 'o', 0x5C },
            { 'P', 0x73 }, { 'q', 0x67 }, { 'r', 0x50 }, { 'S', 0x6D }, { 't', 0x78 }, { 'U', 0x3E },
            { 'u', 0x1C }, { 'y', 0x6E }, { 'Z', 0x5B }, { '-', 0x40 }, { '_', 0x08 }, { '=', 0x48 },
            { '"', 0x22 }, { '\'', 0x02 }, { '[', 0x39 }, { ']', 0x0F }, { '?', 0x53 }, { '°', 0x63 },
        };

        private static byte GetFontChar(char c)
        {
            if (DefaultFont.TryGetValue(c, out byte value)) return value;
            if (DefaultFont.TryGetValue(char.ToUpperInvariant(c), out value)) return value;
            if (DefaultFont.TryGetValue(char.ToLowerInvariant(c), out value)) return value;
            return 0;
        }

        /// <summary>
        /// One segment byte per digit shown: a point or comma lights the point of the digit before
        /// it instead of taking a digit of its own.
        /// </summary>
        public static List<byte> getUncutDataFromDefaultFont(string text)
        {
            var result = new List<byte>();
            bool lastHasPoint = true;
            foreach (char c in text ?? "")
            {
                if (c == '.' || c == ',')
                {
                    if (!lastHasPoint)
                    {
                        result[result.Count - 1] |= 0x80;
                        lastHasPoint = true;
                        continue;
                    }
                    result.Add(0x80);
                    continue;
                }
                result.Add(GetFontChar(c));
                lastHasPoint = false;
            }
            return result;
        }

        /// <summary>
        /// The eight digits of a module, blank-padded or cut. Inverted turns the whole display by
        /// half a turn: digits in reverse order, each digit upside down.
        /// </summary>
        public static byte[] getDataFromDefaultFont(string text, bool inverted)
        {
            var data = getUncutDataFromDefaultFont(text);
            var result = new byte[8];
            for (int i = 0; i < 8 && i < data.Count; i++)
                result[i] = data[i];
            if (!inverted)
                return result;

            var turned = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                byte v = result[7 - i];
                // top <-> bottom, top right <-> bottom left, bottom right <-> top left
                byte t = (byte)(v & 0xC0);
                if ((v & 0x01) != 0) t |= 0x08;
                if ((v & 0x08) != 0) t |= 0x01;
                if ((v & 0x02) != 0) t |= 0x10;
                if ((v & 0x10) != 0) t |= 0x02;
                if ((v & 0x04) != 0) t |= 0x20;
                if ((v & 0x20) != 0) t |= 0x04;
                turned[i] = t;
            }
            return turned;
        }

        #endregion
    }
}
