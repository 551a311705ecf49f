using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SerialDash
{
    /// <summary>
    /// Drives several dashes as one: each settings entry gets its own SerialDashController (found by the
    /// ComportScanner), and the screens, TM1638 leds and RGB leds are numbered across the dashes in the
    /// order of the settings, each dash taking as many as it has (up to what its settings allow).
    /// </summary>
    public class MultipleSerialDashController
    {
        private readonly SerialDashController[] controllers;
        private readonly MultipleArduinoWorker[] workers;
        private readonly CancellationTokenSource ended = new CancellationTokenSource();
        private readonly Dictionary<int, string> texts = new Dictionary<int, string>();

        public MultipleSerialDashController(List<DashSettings> settings)
        {
            Settings = settings;
            controllers = new SerialDashController[settings.Count];
            workers = new MultipleArduinoWorker[settings.Count];
        }

        public event SerialDashController.TM1638ButtonChangedDelegate TM1638_ButtonChanged;
        public event SerialDashController.NamedButtonChangedDelegate AdditionalButtonChanged;
        /// <summary>
        /// A rotary encoder turned, or its button changed (raised by no dash yet: the answer of
        /// PROTOCOL_COMMAND_ROTARYENCODER is not read).
        /// </summary>
        public event SerialDashController.EncoderPositionChangedDelegate EncoderPositionChanged;
        public event SerialDashController.NamedButtonChangedDelegate EncoderButtonChanged;

        public List<DashSettings> Settings { get; }

        /// <summary>
        /// Logical screen to physical screen; a screen past the map's end is shown where it is.
        /// </summary>
        public List<int> ScreenMap { get; set; }

        /// <summary>
        /// The dash of each settings entry, null while it is not connected.
        /// </summary>
        public IEnumerable<DeviceDetails> ConnectedDevices => controllers.Select(i => i?.ConnectedDevice).ToList();

        /// <summary>
        /// The text last set on each logical screen.
        /// </summary>
        public Dictionary<int, string> DisplayState
        {
            get { lock (texts) return texts.ToDictionary(i => i.Key, i => i.Value); }
        }

        public int Rpm { get; set; }
        public int Boost { get; set; }
        public int TachCylinders { get; set; } = 1;
        public List<TachCalibrationPoint> TachCalibrationPoints { get; set; } = new List<TachCalibrationPoint>();
        public int Speedo { get; set; }
        public int Fuel { get; set; }
        public int Temp { get; set; }
        public int Consumption { get; set; }

        /// <summary>
        /// Gear matrix: quarter turns and intensity (0..15) sent with its content.
        /// </summary>
        public int MatrixRotations { get; set; }
        public int MatrixIntensity { get; set; }

        /// <summary>
        /// Graphical LCDs (Nokia and OLED) of all dashes, numbered across them.
        /// </summary>
        public int GLCDCount => ConnectedDevices.Sum(i => i?.GLCDCount ?? 0);
        public int OLEDCount => ConnectedDevices.Sum(i => i?.OLEDCount ?? 0);

        /// <summary>
        /// What each graphical LCD shows, by its number across the dashes.
        /// </summary>
        public GraphLcdSlots GraphLcdData => new GraphLcdSlots(this);

        public class GraphLcdSlots
        {
            private readonly MultipleSerialDashController owner;

            public GraphLcdSlots(MultipleSerialDashController owner)
            {
                this.owner = owner;
            }

            public LcdData this[int index]
            {
                set { owner.Locate(index, d => d.GLCDCount, s => int.MaxValue, (c, i) => c.GraphLcdData[i] = value); }
            }
        }

        /// <summary>
        /// Starts looking for the dashes: every second, each enabled entry without a dash is scanned for.
        /// </summary>
        public void Init()
        {
            var token = ended.Token;
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    for (int i = 0; i < Settings.Count && !token.IsCancellationRequested; i++)
                    {
                        if (controllers[i] != null || Settings[i].disabled)
                            continue;
                        var controller = ComportScanner.Instance.Scan(Settings[i]);
                        if (controller == null)
                            continue;
                        int index = i;
                        controller.TM1638_ButtonChanged += (screen, button, status) => TM1638_ButtonChanged?.Invoke(FirstOf(index, d => d.TM1638ModulesCount, s => s.displayModules) + screen, button, status);
                        controller.AdditionalButtonChanged += (name, status) => AdditionalButtonChanged?.Invoke(name, status);
                        workers[i] = new MultipleArduinoWorker(controller);
                        controllers[i] = controller;
                        if (token.IsCancellationRequested)
                            Close(i);
                    }
                    try { await Task.Delay(1000, token); } catch (TaskCanceledException) { }
                }
            });
        }

        public void SetText(int screen, string text)
        {
            lock (texts) texts[screen] = text;
            int physical = ScreenMap != null && screen >= 0 && screen < ScreenMap.Count ? ScreenMap[screen] : screen;
            Locate(physical, d => d.TM1638ModulesCount + d.SimpleModuleCount, s => s.displayModules, (c, i) => c.SetText(i, text));
        }

        public void ClearText()
        {
            List<int> screens;
            lock (texts) screens = texts.Keys.ToList();
            foreach (var screen in screens)
                SetText(screen, "");
        }

        /// <summary>
        /// Brightness (0..7) of a display module.
        /// </summary>
        public void SetIntensity(int screen, int intensity)
        {
            Locate(screen, d => d.TM1638ModulesCount + d.SimpleModuleCount, s => s.displayModules, (c, i) => c.SetIntensity(i, intensity));
        }

        /// <summary>
        /// Motor values (0..255), numbered across the dashes: a wind channel in use drives its
        /// motor, else the vibration value does.
        /// </summary>
        public void SetMotorOutputs(int?[] wind, int[] vibrations)
        {
            int count = controllers.Length == 0 ? 0 : FirstOf(controllers.Length, d => d.MotorsCount, s => s.Motors);
            for (int motor = 0; motor < count; motor++)
            {
                int value = motor < wind.Length && wind[motor] != null ? wind[motor].Value : motor < vibrations.Length ? vibrations[motor] : 0;
                Locate(motor, d => d.MotorsCount, s => s.Motors, (c, i) => c.SetMotor(i, value));
            }
        }

        /// <summary>
        /// Gear matrix of every dash that has one: all leds off.
        /// </summary>
        public void MatrixClear()
        {
            foreach (var c in GearMatrixControllers())
                c.GearMatrix.Clear();
        }

        /// <summary>
        /// Prints text on the gear matrix from column x, row y, with the built-in font or the given one.
        /// </summary>
        public void MatrixPrint(int x, int y, string text, Dictionary<string, MatrixChar> font = null)
        {
            foreach (var c in GearMatrixControllers())
                c.GearMatrix.Print(x, y, text, font ?? DashFonts.DefaultFont);
        }

        /// <summary>
        /// Lights the first part of the shape's steps, as much as ratio (0..1) of them, moved by x and y.
        /// </summary>
        public void DrawShape(List<ShapeStep> shape, float ratio, int x, int y)
        {
            foreach (var c in GearMatrixControllers())
                c.GearMatrix.DrawShape(shape, ratio, x, y);
        }

        private IEnumerable<SerialDashController> GearMatrixControllers()
        {
            return controllers.Where(i => i?.ConnectedDevice != null && i.ConnectedDevice.HasGearMatrix > 0);
        }

        public void SetInvertedScreen(int screen, bool inverted)
        {
            Locate(screen, d => d.TM1638ModulesCount + d.SimpleModuleCount, s => s.displayModules, (c, i) => c.SetInvertedScreen(i, inverted));
        }

        public void SetLedColor(int module, int led, LedColor color)
        {
            Locate(module, d => d.TM1638ModulesCount, s => s.displayModules, (c, i) => c.SetLedColor(i, led, color));
        }

        /// <summary>
        /// Every TM1638 led of every dash.
        /// </summary>
        public void SetLedsColor(LedColor color)
        {
            foreach (var c in controllers.Where(i => i?.ConnectedDevice != null))
                for (int m = 0; m < c.ConnectedDevice.TM1638ModulesCount; m++)
                    for (int l = 0; l < 8; l++)
                        c.SetLedColor(m, l, color);
        }

        /// <summary>
        /// Last colour set for each of the first 32 RGB leds (by index across all dashes), for the RGB emulator window.
        /// </summary>
        public Color[] RGBLedsState { get; } = new Color[32];

        public void SetRGBLedColor(int index, Color color)
        {
            if (index >= 0 && index < RGBLedsState.Length)
                RGBLedsState[index] = color;
            Locate(index, d => d.RGBLedsCount, s => s.RgbLeds, (c, i) => c.SetRGBLedColor(i, color));
        }

        /// <summary>
        /// Every RGB led of every dash.
        /// </summary>
        public void SetRGBLedColor(Color color)
        {
            for (int l = 0; l < RGBLedsState.Length; l++)
                RGBLedsState[l] = color;
            foreach (var c in controllers.Where(i => i?.ConnectedDevice != null))
                for (int l = 0; l < c.ConnectedDevice.RGBLedsCount; l++)
                    c.SetRGBLedColor(l, color);
        }

        /// <summary>
        /// Sends the state to every connected dash, each on its own worker (a late dash merges the
        /// updates it missed).
        /// </summary>
        public void Send(byte[] customMessage)
        {
            for (int i = 0; i < controllers.Length; i++)
            {
                if (controllers[i] == null)
                    continue;
                Share(controllers[i]);
                workers[i].customMessage = customMessage;
                workers[i].Restart();
            }
        }

        /// <summary>
        /// Writes nothing; only the statistics of the dashes go on.
        /// </summary>
        public void FakeSend(byte[] customMessage)
        {
            foreach (var c in controllers.Where(i => i != null))
            {
                Share(c);
                c.Send(customMessage, true);
            }
        }

        public void End()
        {
            ended.Cancel();
            for (int i = 0; i < controllers.Length; i++)
                Close(i);
        }

        private void Close(int i)
        {
            var controller = controllers[i];
            if (controller == null)
                return;
            workers[i]?.Dispose();
            controller.End();
            ComportScanner.Instance.Release(controller);
        }

        private void Share(SerialDashController c)
        {
            c.Rpm = Rpm;
            c.Boost = Boost;
            c.TachCylinders = TachCylinders;
            c.TachCalibrationPoints = TachCalibrationPoints;
            c.GearMatrix.Rotations = MatrixRotations;
            c.GearMatrix.Intensity = MatrixIntensity;
        }

        /// <summary>
        /// Number of items (screens, leds) that the dashes before the one of settings entry index take.
        /// </summary>
        private int FirstOf(int index, Func<DeviceDetails, int> count, Func<DashSettings, int> allowed)
        {
            int first = 0;
            for (int i = 0; i < index; i++)
                first += Taken(i, count, allowed);
            return first;
        }

        private int Taken(int i, Func<DeviceDetails, int> count, Func<DashSettings, int> allowed)
        {
            var device = controllers[i]?.ConnectedDevice;
            return device == null ? 0 : Math.Min(count(device), Math.Max(0, allowed(Settings[i])));
        }

        private void Locate(int item, Func<DeviceDetails, int> count, Func<DashSettings, int> allowed, Action<SerialDashController, int> apply)
        {
            if (item < 0)
                return;
            for (int i = 0; i < controllers.Length; i++)
            {
                int taken = Taken(i, count, allowed);
                if (item < taken)
                {
                    apply(controllers[i], item);
                    return;
                }
                item -= taken;
            }
        }
    }
}
