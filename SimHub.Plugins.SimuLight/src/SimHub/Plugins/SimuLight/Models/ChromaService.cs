/*
 * Wraps the Razer Chroma SDK. Start initializes the SDK and launches a background worker thread.
 * The Set...Colors methods write packed colors into one int buffer per peripheral, and the worker
 * loop pushes those buffers to the SDK. Writers and the worker share the buffers and their change
 * counters under lockObj. A counter above zero marks a buffer for sending, and the worker clears
 * the counter when it sends. About once a second the worker also resends every buffer, changed or
 * not. Stop ends the loop, waits for the thread, uninitializes the SDK and resets the state so
 * Start can run again.
 */
using ChromaSDK;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using TaltaZa.Extensions;

namespace SimHub.Plugins.SimuLight.Models
{
    public class ChromaService
    {
        /// <summary>
        /// Codes compared with InitSDK's return value. ResultNotInitialized is the state before
        /// Start and after Stop.
        /// </summary>
        private const int ResultSuccess = 0;
        private const int ResultNotInitialized = -1;
        private const int ResultDllNotFound = 6023;
        private const int ResultDllInvalidSignature = 6033;

        /// <summary>
        /// Initialized holds only at 0 and Failed only for positive codes, so -1 counts as neither.
        /// </summary>
        private int _mResult = -1;
        /// <summary>
        /// The worker loop checks this flag before each pass.
        /// </summary>
        private bool Stopping;
        private long timeMS;
        private Thread thread;

        /// <summary>
        /// Packed colors, one entry per LED. GameLoop sizes them from SDK queries on the worker
        /// thread, so they stay null until the worker's first pass, and writes made before then are
        /// dropped.
        /// </summary>
        private int[] colorsChromaLink;
        private int[] colorsHeadset;
        private int[] colorsKeyboardExtended;
        private int[] colorsKeyboardKeys;
        private int[] colorsKeypad;
        private int[] colorsMouse;
        private int[] colorsMousepad;

        // counting how many time have we updated
        int colorsChromaLinkChanged = 1;
        int colorsHeadsetChanged = 1;
        int colorsKeyboardExtendedChanged = 1;
        int colorsKeyboardKeysChanged = 1;
        int colorsKeypadChanged = 1;
        int colorsMouseChanged = 1;
        int colorsMousepadChanged = 1;

        private object lockObj = new object(); // read-write from UI => lock

        public bool Initialized => _mResult == ResultSuccess;

        public bool Failed => _mResult > ResultSuccess;

        public void Stop()
        {
            // The flag is set before Join, so the loop exits after its current pass and Join can
            // return.
            Stopping = true;
            thread?.Join();
            thread = null;

            if (Initialized)
            {
                ChromaAnimationAPI.Uninit();
            }

            // Resetting the result makes Initialized false, so the next Start calls InitSDK again.
            _mResult = ResultNotInitialized;
        }

        public void Start()
        {
            // Returning early here is what lets callers call Start on every frame.
            if (Initialized) return;

            Stopping = false;

            try
            {
                //Set the name and description of your application that will appear in the razer chroma control panel

                var appInfo = new APPINFOTYPE
                {
                    Title = "SimHub",
                    Description = "SimHub",
                    Author_Name = "SimHub",
                    Author_Contact = "https://www.lightvendor.example/",
                    SupportedDevice = (0x01 | //Keyboards                
                                    0x02 | //Mice
                                    0x04 | //Headset
                                    0x08 | //Mousepads
                                    0x10 | //Keypads
                                    0x20), //ChromaLink
                    Category = 1
                };

                // Any nonzero result becomes an exception below; the two known DLL errors get
                // their own messages.
                _mResult = ChromaAnimationAPI.InitSDK(ref appInfo);

                // If there is an error, throw it
                if (_mResult == ResultDllNotFound)
                {
                    throw new Exception($"Chroma DLL is not found! {RazerErrors.GetResultString(_mResult)}");
                }

                if (_mResult == ResultDllInvalidSignature)
                {
                    throw new Exception($"Chroma DLL has an invalid signature! {RazerErrors.GetResultString(_mResult)}");
                }

                if (_mResult != ResultSuccess)
                {
                    throw new Exception($"Failed to initialize Chroma! {RazerErrors.GetResultString(_mResult)}");
                }


                System.Threading.Thread.Sleep(100); //Wait a bit for Chroma initialization

            }
            finally
            {
                // The worker is started only on success. After a failed InitSDK the exception
                // still propagates, and no thread is started.
                if (Initialized)
                {
                    thread = new Thread(GameLoop)
                    {
                        IsBackground = true,
                        Name = $"Razer chroma worker thread"
                    };

                    thread.Start();
                }
            }
        }

        private static int GetColorArraySize1D(ChromaAnimationAPI.Device1D device)
        {
            // The LED count of a one-dimensional device.
            return ChromaAnimationAPI.GetMaxLeds(device);
        }

        private static int GetColorArraySize2D(ChromaAnimationAPI.Device2D device)
        {
            var row = ChromaAnimationAPI.GetMaxRow(device);
            var col = ChromaAnimationAPI.GetMaxColumn(device);

            // For example, 6 rows and 22 columns give a buffer of 132 entries.
            return row * col;
        }

        private void GameLoop()
        {

            // The sizes are queried here, on the worker thread, right before the buffers are
            // allocated.
            var ChromaLinkArr = GetColorArraySize1D(ChromaAnimationAPI.Device1D.ChromaLink);
            var HeadsetArr = GetColorArraySize1D(ChromaAnimationAPI.Device1D.Headset);
            var KeyboardArr = GetColorArraySize2D(ChromaAnimationAPI.Device2D.Keyboard);
            var KeyboardExtendedArr = GetColorArraySize2D(ChromaAnimationAPI.Device2D.KeyboardExtended);
            var KeypadArr = GetColorArraySize2D(ChromaAnimationAPI.Device2D.Keypad);
            var MouseArr = GetColorArraySize2D(ChromaAnimationAPI.Device2D.Mouse);
            var MousepadArr = GetColorArraySize1D(ChromaAnimationAPI.Device1D.Mousepad);

            // setup arrays
            lock (lockObj)
            {
                colorsChromaLink = new int[ChromaLinkArr];
                colorsHeadset = new int[HeadsetArr];
                colorsKeyboardExtended = new int[KeyboardExtendedArr];
                colorsKeyboardKeys = new int[KeyboardArr];
                colorsKeypad = new int[KeypadArr];
                colorsMouse = new int[MouseArr];
                colorsMousepad = new int[MousepadArr];

                // Counters start at 1, so the first pass sends every buffer once.
                colorsChromaLinkChanged = 1;
                colorsHeadsetChanged = 1;
                colorsKeyboardExtendedChanged = 1;
                colorsKeyboardKeysChanged = 1;
                colorsKeypadChanged = 1;
                colorsMouseChanged = 1;
                colorsMousepadChanged = 1;
            }

            // stopwatch for refreshing static lighting.
            // if refresh is not run, the sdk turns off lighting.
            var sw = Stopwatch.StartNew();
            var lastRefreshMs = 0L;

            while (!Stopping)
            {
                // this will go on as fast as possible
                // putting a lock between different fields

                // true if any change
                var hasChanged = false;

                // executes every second
                bool shouldRefresh = false;
                // Once more than 1000 ms have passed since the last refresh, shouldRefresh makes
                // this pass send every buffer, even unchanged ones.
                if (sw.ElapsedMilliseconds - lastRefreshMs > 1000)
                {
                    shouldRefresh = true;
                    lastRefreshMs = sw.ElapsedMilliseconds;
                }

                lock (lockObj)
                {
                    IfChanged(ref colorsChromaLinkChanged, () => { ChromaAnimationAPI.SetEffectCustom1D((int)ChromaAnimationAPI.Device1D.ChromaLink, colorsChromaLink); }, ref hasChanged, shouldRefresh);
                    IfChanged(ref colorsHeadsetChanged, () => { ChromaAnimationAPI.SetEffectCustom1D((int)ChromaAnimationAPI.Device1D.Headset, colorsHeadset); }, ref hasChanged, shouldRefresh);
                    IfChanged(ref colorsMousepadChanged, () => { ChromaAnimationAPI.SetEffectCustom1D((int)ChromaAnimationAPI.Device1D.Mousepad, colorsMousepad); }, ref hasChanged, shouldRefresh);

                    // both needs to be set here
                    if (colorsKeyboardExtendedChanged > 0 || colorsKeyboardKeysChanged > 0 || shouldRefresh)
                    {
                        // Either keyboard counter, or a refresh, sends both keyboard buffers
                        // together, and both counters are cleared at the same time.
                        ChromaAnimationAPI.SetCustomColorFlag2D((int)ChromaAnimationAPI.Device2D.KeyboardExtended, colorsKeyboardExtended);
                        ChromaAnimationAPI.SetEffectKeyboardCustom2D((int)ChromaAnimationAPI.Device2D.KeyboardExtended, colorsKeyboardExtended, colorsKeyboardKeys);
                        colorsKeyboardExtendedChanged = 0;
                        colorsKeyboardKeysChanged = 0;
                    }

                    IfChanged(ref colorsKeypadChanged, () => { ChromaAnimationAPI.SetEffectCustom2D((int)ChromaAnimationAPI.Device2D.Keypad, colorsKeypad); }, ref hasChanged, shouldRefresh);
                    IfChanged(ref colorsMouseChanged, () => { ChromaAnimationAPI.SetEffectCustom2D((int)ChromaAnimationAPI.Device2D.Mouse, colorsMouse); }, ref hasChanged, shouldRefresh);

                }

                // Sleeps 33 ms after a pass that sent something and 5 ms after an idle pass.
                if (hasChanged)
                {
                    // if updated then wait a bit before next loop
                    System.Threading.Thread.Sleep(33);
                }
                else
                {
                    // else just wait a short while
                    System.Threading.Thread.Sleep(5);
                }
            }
        }



        /// <summary>
        /// Runs a batch of writes under the worker's lock, so the worker cannot send between two
        /// writes of the same batch.
        /// </summary>
        public void WithLock(Action a)
        {
            lock (lockObj)
            {
                a();
            }
        }

        /// <summary>
        /// Writes one packed color into every entry of the array.
        /// </summary>
        public void SetStaticColor(int[] colors, int color)
        {
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = color;
            }
        }

        private static int ToRazer(System.Drawing.Color c)
        {
            // Puts red in the low byte, green in the next byte and blue in the third. For example,
            // pure red (255,0,0) gives 0x0000FF and pure blue gives 0xFF0000.
            return c.R + (c.G << 8) + (c.B << 16);
        }

        private void ApplyColors(int[] target, IList<ColorResult> inputs, ref int changed)
        {
            if (ApplyColors(target, inputs))
            {
                // Several changes before the next worker pass only raise the count; IfChanged
                // clears the whole count and sends once.
                Interlocked.Increment(ref changed);
            }
        }

        private bool ApplyColors(int[] target, IList<ColorResult> inputs)
        {
            // A null target means GameLoop has not allocated this buffer yet, so the input is
            // dropped and reported as unchanged.
            if (target == null) return false;

            bool changed = false;

            if (inputs == null || inputs.Count == 0)
            {
                // OFF
                for (int i = 0; i < target.Length; i++)
                {
                    var c = ToRazer(Color.Black);
                    // Only the low 24 bits are compared. An entry is rewritten, and counted as
                    // changed, only when its color really differs.
                    if((target[i] & 0xffffff) != (c & 0xffffff))
                    {
                        target[i] = c;
                        changed = true;
                    }
                }
            }
            else if (inputs.Count == 1)
            {
                // ALL same color
                var c = ToRazer(inputs[0].Color);

                for (int i = 0; i < target.Length; i++)
                {
                    if ((target[i] & 0xffffff) != (c & 0xffffff))
                    {
                        target[i] = c;
                        changed = true;
                    }
                }
            }
            else
            {
                // match led with available colors
                // forcing led to always have a color
                // make it easier to use other kind of profiles
                for (int i = 0; i < target.Length; i++)
                {
                    // Each LED takes the input at its own index; where no input is found, it is
                    // set to black. For example, with 5 LEDs and 3 inputs, LEDs 0 to 2 take inputs
                    // 0 to 2, and LEDs 3 and 4 turn black.
                    var c = ToRazer(inputs.ItemAtIndexOrDefault(i)?.Color ?? Color.Black);

                    if ((target[i] & 0xffffff) != (c & 0xffffff))
                    {
                        target[i] = c;
                        changed = true;
                    }
                }
            }

            return changed;
        }

        internal void SetChromaLinkColors(IList<ColorResult> colors)
        {
            ApplyColors(colorsChromaLink, colors, ref colorsChromaLinkChanged);
        }

        internal void SetHeadsetColors(IList<ColorResult> colors)
        {
            ApplyColors(colorsHeadset, colors, ref colorsHeadsetChanged);
        }

        internal void SetMousepadColors(IList<ColorResult> colors)
        {
            ApplyColors(colorsMousepad, colors, ref colorsMousepadChanged);
        }

        internal void SetKeypadColors(IList<ColorResult> colors)
        {
            ApplyColors(colorsKeypad, colors, ref colorsKeypadChanged);
        }

        internal void SetMouseColors(IList<ColorResult> colors)
        {
            ApplyColors(colorsMouse, colors, ref colorsMouseChanged);
        }

        internal void SetKeyboardColors(IList<ColorResult> colors)
        {
            // Both keyboard buffers get the same list, and each maps it over its own length.
            ApplyColors(colorsKeyboardExtended, colors, ref colorsKeyboardExtendedChanged);
            ApplyColors(colorsKeyboardKeys, colors, ref colorsKeyboardKeysChanged);
        }

        private static void IfChanged(ref int counter, Action a, ref bool bHasChanged, bool refresh)
        {
            // Reads and clears the counter in one step. For example, three writes since the last
            // pass give 3, but the action still runs only once.
            var times = Interlocked.Exchange(ref counter, 0);

            if (refresh)
            {
                // A refresh forces one send even when the counter was zero.
                times = 1;
            }

            if (times > 0)
            {
                a();
            }

            if (times > 0)
            {
                bHasChanged = true;
            }
        }
    }
}
