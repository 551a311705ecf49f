/*
 * Drives Razer Chroma peripherals as one device with many capture areas. AreasChanged splits the
 * device's capture areas into six groups in a fixed order: chroma link, headset, keyboard, keypad,
 * mouse and mousepad. SetColors sends each incoming color result to the matching peripheral setter
 * on a ChromaService. That service runs the SDK session and a worker thread. SetColors calls Start
 * on every frame and relies on it to return early once the SDK is initialized. IsConnected mirrors
 * that initialized state. AssignNames, AllAreas and AreasGroups read the lists that AreasChanged
 * builds, so those lists are null until AreasChanged has run once.
 */
using ChromaSDK;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TaltaZa.Extensions;

namespace SimHub.Plugins.SimuLight.Models
{
    public class AssociatedChromaDevice : MultipleAreaDevice
    {
        /// <summary>
        /// Each peripheral's slice of CaptureAreas, filled in by AreasChanged.
        /// </summary>
        private ObservableCollection<CaptureArea> colorsChromaLink;
        private ObservableCollection<CaptureArea> colorsHeadset;
        private ObservableCollection<CaptureArea> colorsKeyboard;
        private ObservableCollection<CaptureArea> colorsKeypad;
        private ObservableCollection<CaptureArea> colorsMouse;
        private ObservableCollection<CaptureArea> colorsMousepad;
        private CaptureAreaGroup chromaLinkGroup;
        private CaptureAreaGroup headsetGroup;
        private CaptureAreaGroup keyboardGroup;
        private CaptureAreaGroup keypadGroup;
        private CaptureAreaGroup mouseGroup;
        private CaptureAreaGroup mousepadGroup;

        /// <summary>
        /// Built by AreasChanged and null before its first run. AssignNames checks for null;
        /// AllAreas and AreasGroups return the value as it is.
        /// </summary>
        private List<CaptureAreaGroup> _AreasGroups;
        private List<CaptureArea> _UsedAreas;

        private Task updateTask;
        /// <summary>
        /// One service per device; it owns the SDK session, the color buffers and the worker
        /// thread.
        /// </summary>
        private ChromaService ChromaService = new ChromaService();

        public AssociatedChromaDevice() : base(12)
        {
            SupportsWhite = false;
            ColorCorrectionSettings.Gamma = 1.0;
        }

        [JsonIgnore]
        public override string Name
        {
            get
            {
                return "Razer Chroma";
            }
        }

        public override void Stop()
        {
            Dispose();
        }

        public override void Dispose()
        {
            // Stopping the service joins its worker thread and uninitializes the SDK. The next
            // SetColors call starts it again.
            ChromaService.Stop();
            IsConnected = false;
        }

        public override void AssignNames()
        {
            // Does nothing until AreasChanged has built the groups.
            if (_AreasGroups != null)
            {
                foreach (CaptureAreaGroup group in _AreasGroups)
                {
                    // A group with one area gets a name such as "Razer Chroma Headset". In a
                    // larger group each area gets its 1-based position, from "Razer Chroma Chroma
                    // link 1" to "Razer Chroma Chroma link 5".
                    if (group.Areas.Count == 1)
                    {
                        group.Areas.First().Title = this.Name + " " + group.Title;
                    }
                    else
                    {
                        foreach (CaptureArea area in group.Areas)
                        {
                            area.Title = this.Name + " " + group.Title + " " + (group.Areas.IndexOf(area) + 1);
                        }
                    }
                }
            }
        }

        public override void SetColors(IList<ColorResult> colors)
        {
            try
            {
                // Returns at once when the SDK is already initialized. When the SDK cannot be
                // initialized, Start throws and the catch below logs the error. After Stop, this
                // call initializes the SDK again.
                ChromaService.Start();
                if (ChromaService.Initialized)
                {
                    // All six setters run inside the service lock, the same lock the worker takes
                    // for its send pass. The worker therefore sees either none or all of this
                    // frame's updates.
                    ChromaService.WithLock(() =>
                    {
                        // Each peripheral gets only the results whose AreaGroup equals its group.
                        // In ChromaService.ApplyColors, an empty selection turns the peripheral
                        // black, one result fills every LED, and several results are mapped by
                        // position.
                        ChromaService.SetChromaLinkColors(colors.Where(i => i.AreaGroup == ChromaLinkGroup).ToList());
                        ChromaService.SetHeadsetColors(colors.Where(i => i.AreaGroup == HeadsetGroup).ToList());
                        ChromaService.SetKeyboardColors(colors.Where(i => i.AreaGroup == KeyboardGroup).ToList());
                        ChromaService.SetKeypadColors(colors.Where(i => i.AreaGroup == KeypadGroup).ToList());
                        ChromaService.SetMouseColors(colors.Where(i => i.AreaGroup == MouseGroup).ToList());
                        ChromaService.SetMousepadColors(colors.Where(i => i.AreaGroup == MousepadGroup).ToList());
                    });
                }
            }
            catch (Exception ex)
            {
                SimHub.Logging.Current.Error(ex.ToString());
            }
            finally
            {
                // Runs after a failure too, so IsConnected always follows the SDK's initialized
                // state.
                IsConnected = ChromaService.Initialized;
            }
        }

        /// <summary>
        /// Not serialized; AreasChanged rebuilds it from CaptureAreas.
        /// </summary>
        [JsonIgnore]
        private ObservableCollection<CaptureArea> ColorsChromaLink
        {
            get { return this.colorsChromaLink; }
            set
            {
                if (Equals(this.colorsChromaLink, value))
                {
                    return;
                }

                this.colorsChromaLink = value;
                this.RaisePropertyChanged(nameof(ColorsChromaLink));
            }
        }

        [JsonIgnore]
        private ObservableCollection<CaptureArea> ColorsHeadset
        {
            get { return this.colorsHeadset; }
            set
            {
                if (Equals(this.colorsHeadset, value))
                {
                    return;
                }

                this.colorsHeadset = value;
                this.RaisePropertyChanged(nameof(ColorsHeadset));
            }
        }

        [JsonIgnore]
        private ObservableCollection<CaptureArea> ColorsKeyboard
        {
            get { return this.colorsKeyboard; }
            set
            {
                if (Equals(this.colorsKeyboard, value))
                {
                    return;
                }

                this.colorsKeyboard = value;
                this.RaisePropertyChanged(nameof(ColorsKeyboard));
            }
        }

        [JsonIgnore]
        private ObservableCollection<CaptureArea> ColorsKeypad
        {
            get { return this.colorsKeypad; }
            set
            {
                if (Equals(this.colorsKeypad, value))
                {
                    return;
                }

                this.colorsKeypad = value;
                this.RaisePropertyChanged(nameof(ColorsKeypad));
            }
        }

        [JsonIgnore]
        private ObservableCollection<CaptureArea> ColorsMouse
        {
            get { return this.colorsMouse; }
            set
            {
                if (Equals(this.colorsMouse, value))
                {
                    return;
                }

                this.colorsMouse = value;
                this.RaisePropertyChanged(nameof(ColorsMouse));
            }
        }

        [JsonIgnore]
        private ObservableCollection<CaptureArea> ColorsMousepad
        {
            get { return this.colorsMousepad; }
            set
            {
                if (Equals(this.colorsMousepad, value))
                {
                    return;
                }

                this.colorsMousepad = value;
                this.RaisePropertyChanged(nameof(ColorsMousepad));
            }
        }

        /// <summary>
        /// Replaced with a new instance by each AreasChanged call. SetColors matches
        /// ColorResult.AreaGroup against these instances.
        /// </summary>
        public CaptureAreaGroup ChromaLinkGroup
        {
            get { return this.chromaLinkGroup; }
            private set
            {
                if (Equals(this.chromaLinkGroup, value))
                {
                    return;
                }

                this.chromaLinkGroup = value;
                this.RaisePropertyChanged(nameof(ChromaLinkGroup));
            }
        }

        public CaptureAreaGroup HeadsetGroup
        {
            get { return this.headsetGroup; }
            private set
            {
                if (Equals(this.headsetGroup, value))
                {
                    return;
                }

                this.headsetGroup = value;
                this.RaisePropertyChanged(nameof(HeadsetGroup));
            }
        }

        public CaptureAreaGroup KeyboardGroup
        {
            get { return this.keyboardGroup; }
            private set
            {
                if (Equals(this.keyboardGroup, value))
                {
                    return;
                }

                this.keyboardGroup = value;
                this.RaisePropertyChanged(nameof(KeyboardGroup));
            }
        }


        public CaptureAreaGroup KeypadGroup
        {
            get { return this.keypadGroup; }
            private set
            {
                if (Equals(this.keypadGroup, value))
                {
                    return;
                }

                this.keypadGroup = value;
                this.RaisePropertyChanged(nameof(KeypadGroup));
            }
        }

        public CaptureAreaGroup MouseGroup
        {
            get { return this.mouseGroup; }
            private set
            {
                if (Equals(this.mouseGroup, value))
                {
                    return;
                }

                this.mouseGroup = value;
                this.RaisePropertyChanged(nameof(MouseGroup));
            }
        }

        public CaptureAreaGroup MousepadGroup
        {
            get { return this.mousepadGroup; }
            private set
            {
                if (Equals(this.mousepadGroup, value))
                {
                    return;
                }

                this.mousepadGroup = value;
                this.RaisePropertyChanged(nameof(MousepadGroup));
            }
        }


        public override void AreasChanged()
        {
            // A snapshot of the current capture areas, handed out in order by Allocate.
            var areas = CaptureAreas.ToList();

            int cursor = 0;

            // Hands out consecutive areas starting at cursor and then advances cursor, so each
            // call takes a separate slice in call order. A count of zero or less, or a cursor
            // already past the end, gives an empty collection instead of an error.
            ObservableCollection<CaptureArea> Allocate(int count)
            {
                if (count <= 0)
                    return new ObservableCollection<CaptureArea>();

                if (cursor >= areas.Count)
                    return new ObservableCollection<CaptureArea>();

                var left = areas.Count - cursor;
                // Example with 7 areas: chroma link takes areas 0 to 4, headset takes 5, keyboard
                // takes 6, and keypad, mouse and mousepad get empty collections.
                var takeCount = Math.Min(count, left);

                var taken = areas.Skip(cursor).Take(takeCount).ToList();

                cursor += takeCount;

                return new ObservableCollection<CaptureArea>(taken);
            }

            // The counts add up to 10 areas. Any area past the tenth belongs to no group and is
            // left out of _UsedAreas.
            const int ChromaLinkCount = 5;
            const int HeadsetCount = 1;
            const int KeyboardCount = 1;
            const int KeypadCount = 1;
            const int MouseCount = 1;
            const int MousepadCount = 1;

            // The call order decides which stored areas each peripheral receives, so reordering
            // these lines changes that mapping.
            ColorsChromaLink = Allocate(ChromaLinkCount);
            ColorsHeadset = Allocate(HeadsetCount);
            ColorsKeyboard = Allocate(KeyboardCount);
            ColorsKeypad = Allocate(KeypadCount);
            ColorsMouse = Allocate(MouseCount);
            ColorsMousepad = Allocate(MousepadCount);

            ChromaLinkGroup = new CaptureAreaGroup("Chroma link", ColorsChromaLink);
            HeadsetGroup = new CaptureAreaGroup("Headset", ColorsHeadset);
            KeyboardGroup = new CaptureAreaGroup("Keyboard", ColorsKeyboard);
            KeypadGroup = new CaptureAreaGroup("Keypad", ColorsKeypad);
            MouseGroup = new CaptureAreaGroup("Mouse", ColorsMouse);
            MousepadGroup = new CaptureAreaGroup("Mousepad", ColorsMousepad);

            // The group order here is also the order of AreasGroups and of the flattened AllAreas
            // list.
            _AreasGroups = new List<CaptureAreaGroup> { ChromaLinkGroup, HeadsetGroup, KeyboardGroup, KeypadGroup, MouseGroup, MousepadGroup };
            _UsedAreas = this._AreasGroups.SelectMany(i => i.Areas).ToList();
        }

        /// <summary>
        /// Holds only the areas that were handed to a group; null before AreasChanged.
        /// </summary>
        public override IList<CaptureArea> AllAreas => _UsedAreas;

        [JsonIgnore]
        public override IList<CaptureAreaGroup> AreasGroups => _AreasGroups;



    }
}
