/*
 * Holds the light-output settings models and keeps them in step. BluetoothSettings owns a list of
 * light devices and rebuilds a flat list of all their capture areas whenever the device list, a
 * device's areas, or an area's size changes. It also pushes the current area profile to every
 * device and passes each device's enable-state changes to the others. CaptureArea is a
 * change-notifying rectangle whose Left, Top, Width and Height are fractions of the screen size,
 * with colors and clipboard copy. AdaLightOutputSettings holds serial output options, and
 * ColorResult pairs an area group with a color.
 */
namespace SimHub.Plugins.SimuLight.Models
{
    using SimHub.Bluetooth;
    using SimHub.Plugins.DataPlugins.RGBDriver;
    using SimHub.Plugins.UI.DeviceScannerModels;
    using Newtonsoft.Json;
    using Q42.HueApi.Models.Bridge;
    using Q42.HueApi.Models.Groups;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Drawing;
    using System.ComponentModel;
    using System.Linq;
    using SimHub.Plugins.SimuLight.UI;
    using SimHub.Plugins.SimuLight.Core.Colors;
    using SimHub.Plugins.SimuLight.AreasProfiles;
    using SimHub.Plugins.ProfilesCommon;
    using global::Govee.Models;
    using TaltaZa;
    
    /// <summary>
    /// Device container for Bluetooth, Govee, Hue and Chroma lights. Subscriptions made in the
    /// constructor and in UpdateAreaList drive the rest of the class. Adding a device raises
    /// Devices.CollectionChanged, which rebuilds Areas inside the same lock that guards the Add
    /// call.
    /// </summary>
    [Fody.ConfigureAwait(false)]
    public class BluetoothSettings : AreaContainerBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Recomputed at the end of each UpdateAreaList; true when two or more Hue devices share
        /// one BridgeID.
        /// </summary>
        private bool hasHueBridgeConflicts;
        [JsonIgnore]
        public bool HasHueBridgeConflicts
        {
            get => this.hasHueBridgeConflicts;
            set
            {
                if (this.hasHueBridgeConflicts == value)
                {
                    return;
                }
                this.hasHueBridgeConflicts = value;
                this.OnPropertyChanged(nameof(this.HasHueBridgeConflicts));
            }
        }
        /// <summary>
        /// Serializes profile switches, so two CurrentProfileChanged events cannot interleave their
        /// assignment and broadcast loops.
        /// </summary>
        private readonly object profileSwitchLock = new object();
        /// <summary>
        /// While true, D_OnIsEnabledChanged does nothing. It starts true, so enable broadcasts are
        /// ignored until a profile switch has run once and cleared it.
        /// </summary>
        private bool isSwitching = true;

        /// <summary>
        /// Not serialized with these settings; the driver is given its own JSON path, distinct from
        /// the one used by AdaLightOutputSettings.
        /// </summary>
        [JsonIgnore]
        public RGBLedsDriver EffectsDriver { get; }
            = new RGBLedsDriver("PluginsData\\Common\\SimuLightSettings.BTEffectsSettings.json");
        /// <summary>
        /// Created with cycle mode All; its CurrentProfile is copied onto every device on each area
        /// rebuild and each profile switch.
        /// </summary>
        public AreaProfileStore ProfilesStore { get; } = new AreaProfileStore
            {
                ProfilesCycleMode = ProfilesCycleMode.All,
            };

        public ColorProcessor ColorProcessor { get; } = new ColorProcessor();
        public SceneCorrectionSettings SceneCorrectionSettings { get; } = new SceneCorrectionSettings();
        public PlacementGrid PlacementGrid { get; } = new PlacementGrid();
        /// <summary>
        /// Flat list rebuilt from scratch by UpdateAreaList, in device order, then group order,
        /// then area order. It is exposed read-only through GetAreas and Area, which both return
        /// this same instance.
        /// </summary>
        [JsonIgnore]
        private ObservableCollection<CaptureArea> Areas { get; } = new ObservableCollection<CaptureArea>();
        /// <summary>
        /// Persisted device list; every add, remove or reset triggers a full area rebuild through
        /// Devices_CollectionChanged.
        /// </summary>
        public ObservableCollection<ILightDevice> Devices { get; } = new ObservableCollection<ILightDevice>();

        /// <summary>
        /// Subscriptions are made here so that devices added by deserialization into Devices
        /// already trigger UpdateAreaList.
        /// </summary>
        public BluetoothSettings()
        {
            Devices.CollectionChanged += this.Devices_CollectionChanged;
            ProfilesStore.CurrentProfileChanged += ProfilesStore_CurrentProfileChanged;
        }

        /// <summary>
        /// Assigns the new profile to all devices with isSwitching set, so any enable events the
        /// assignment raises are not broadcast half-way through. Then it announces each device to
        /// all the others once every device holds the new profile. With devices A, B and C, B and C
        /// each receive DeviceEnabledChanged(A), and so on, for 3 × 2 = 6 calls.
        /// </summary>
        private void ProfilesStore_CurrentProfileChanged(object sender, EventArgs e)
        {
            lock (profileSwitchLock)
            {
                isSwitching = true;
                try
                {
                    foreach (var device in Devices)
                    {
                        device.AreaProfile = ProfilesStore.CurrentProfile;
                    }
                }
                finally
                {
                    // Cleared in finally so a throwing profile assignment cannot leave broadcasts
                    // suppressed for good.
                    isSwitching = false;
                }
                foreach (var device in Devices)
                {
                    D_OnIsEnabledChanged(device, new EventArgs());
                }
            }
        }
        
        private bool isEnabled;
        public bool IsEnabled
        {
            get => this.isEnabled;
            set
            {
                if (this.isEnabled == value)
                {
                    return;
                }
                this.isEnabled = value;
                this.OnPropertyChanged(nameof(this.IsEnabled));
            }
        }

        /// <summary>
        /// Any kind of collection change, including removal, leads to the same full rebuild.
        /// </summary>
        private void Devices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateAreaList();
        }
        /// <summary>
        /// Rebuilds Areas and rewires handlers. Each handler is removed before it is added, so a
        /// device or area visited by many rebuilds stays subscribed exactly once. Removed devices
        /// are not visited, so nothing is done for them here.
        /// </summary>
        private void UpdateAreaList()
        {
            this.Areas.Clear();
            foreach (var device in Devices)
            {
                // Keeps newly added devices on the same profile as the others.
                device.AreaProfile = ProfilesStore.CurrentProfile;
                device.AllAreasChanged -= this.Device_AllAreasChanged;
                device.AllAreasChanged += this.Device_AllAreasChanged;
                device.OnIsEnabledChanged -= this.D_OnIsEnabledChanged;
                device.OnIsEnabledChanged += this.D_OnIsEnabledChanged;
                foreach (var group in device.AreasGroups)
                {
                    foreach (var area in group.Areas)
                    {
                        this.Areas.Add(area);
                        area.SizeChanged -= this.CaptureArea_SizeChanged;
                        area.SizeChanged += this.CaptureArea_SizeChanged;
                        area.GroupChanged -= this.CaptureArea_GroupChanged;
                        area.GroupChanged += this.CaptureArea_GroupChanged;
                    }
                }
            }
            // SetFinalSize gets Size.Empty here and on every area size change, so each rebuild and
            // each area move or resize goes through it.
            this.SetFinalSize(System.Drawing.Size.Empty);

            // Groups Hue devices by bridge. Two groups on one bridge give a group with Count 2, so
            // the flag becomes true; one group per bridge leaves it false.
            this.HasHueBridgeConflicts = this.Devices.OfType<AssociatedHueDevice>().GroupBy(i => i.BridgeID)
                .Any(i => i.Count() > 1);
        }

        /// <summary>
        /// Tells every other device that the sender's enable state changed; the sender itself is
        /// skipped. Nothing happens during a profile switch or when the sender is not an
        /// ILightDevice.
        /// </summary>
        private void D_OnIsEnabledChanged(object sender, EventArgs e)
        {
            if (isSwitching)
                return;
            
            if (sender is ILightDevice changedDevice)
            {
                foreach (var device in Devices)
                {
                    if (device != changedDevice)
                    {
                        device.DeviceEnabledChanged(changedDevice);
                    }
                }
            }
        }

        /// <summary>
        /// A device's groups or areas changed, so the whole flat list and its subscriptions are
        /// rebuilt.
        /// </summary>
        private void Device_AllAreasChanged(object sender, EventArgs e)
        {
            this.UpdateAreaList();
        }

        private void CaptureArea_GroupChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Geometry of one area changed; the combined size is recomputed with no rebuild of the
        /// list.
        /// </summary>
        private void CaptureArea_SizeChanged(object sender, EventArgs e)
        {
            this.SetFinalSize(System.Drawing.Size.Empty);
        }

        /// <summary>
        /// Adds a Bluetooth device unless one with the same BluetoothAdress is already listed;
        /// duplicates are silently ignored. Unlike AddHueDevice and AddRazer, no enable broadcast
        /// follows.
        /// </summary>
        internal void AddBtDevice(BTDevice device)
        {
            lock (this.GetLockObject())
            {
                var existing = this.Devices.OfType<AssociatedBTDevice>().Any(i => i.BluetoothAdress == device.BluetoothAdress);
                if (!existing)
                {
                    this.Devices.Add(new AssociatedBTDevice
                    {
                        Name = device.Name,
                        Services = device.Services,
                        BluetoothAdress = device.BluetoothAdress,
                        DiscriminatingServiceUUId = device.DiscriminatingServiceUUId,
                    });
                }
            }
        }

        /// <summary>
        /// Deduplicates on ID against the listed UniqueId. The segment count is given to the
        /// constructor, which is how the new device's area layout is sized.
        /// </summary>
        internal void AddGoveeDevice(ListedDevice<GoveeDevice> device)
        {
            lock (this.GetLockObject())
            {
                var existing = this.Devices.OfType<AssociatedGoveeDevice>().Any(i => i.ID == device.UniqueId);
                if (!existing)
                {
                    var d = new AssociatedGoveeDevice(device.Device.SegmentsCount)
                    {
                        Name = device.Name,
                        Description = device.Description,
                        ID = device.UniqueId,
                    };
                    this.Devices.Add(d);
                }
            }
        }

        /// <summary>
        /// Returns the live collection, not a snapshot, so callers see later rebuilds.
        /// </summary>
        public override IEnumerable<CaptureArea> GetAreas()
        {
            return Areas;
        }

        /// <summary>
        /// Deduplicates on the pair of bridge and group, so one bridge may appear several times
        /// with different groups; that case is what HasHueBridgeConflicts reports. The light count
        /// sizes the device. For bridge "ab12" and group "3" the description becomes "HUE AB12 #
        /// 3". After adding, the new device's enable state is announced to the others.
        /// </summary>
        internal void AddHueDevice(ListedDevice<LocatedBridge> bridge, ListedDevice<Group> group)
        {
            lock (this.GetLockObject())
            {
                var existing = this.Devices.OfType<AssociatedHueDevice>()
                    .Any(i => i.BridgeID == bridge.Device.BridgeId && i.GroupID == group.Device.Id);
                if (existing)
                {
                    return;
                }
                var hueDevice = new AssociatedHueDevice(group.Device.Lights.Count)
                {
                    Name = group.Name,
                    Description = "HUE " + bridge.Device.BridgeId.ToUpperInvariant() + " # " + group.Device.Id.ToUpperInvariant(),
                    BridgeID = bridge.Device.BridgeId,
                    GroupID = group.Device.Id,
                };
                Devices.Add(hueDevice);

                D_OnIsEnabledChanged(hueDevice, new EventArgs());
            }
        }

        /// <summary>
        /// No duplicate check: each call adds another AssociatedChromaDevice and announces it to
        /// the other devices.
        /// </summary>
        internal void AddRazer()
        {
            lock (this.GetLockObject())
            {
                var d =  new AssociatedChromaDevice();
                    
                Devices.Add(d);
                D_OnIsEnabledChanged(d, new EventArgs());
            }
        }

        #region FocusedAreas

        /// <summary>
        /// Same collection instance as GetAreas; excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<CaptureArea> Area
        {
            get
            {
                return this.Areas;
            }
        }
        
        /// <summary>
        /// Area currently focused in the UI; not persisted.
        /// </summary>
        private CaptureArea focusedArea;
        [JsonIgnore]
        public CaptureArea FocusedArea
        {
            get => this.focusedArea;
            internal set
            {
                if (Equals(this.focusedArea, value))
                {
                    return;
                }
                this.focusedArea = value;
                // FocusedAreas is derived from this field, so a change notifies both names.
                this.OnPropertyChanged(nameof(FocusedAreas), nameof(FocusedArea));
            }
        }


        /// <summary>
        /// Null, not an empty list, when nothing is focused; otherwise a new one-item list on each
        /// read.
        /// </summary>
        public IEnumerable<CaptureArea> FocusedAreas
        {
            get
            {
                if (this.FocusedArea == null)
                {
                    return null;
                }
                return new List<CaptureArea>
                {
                    this.FocusedArea,
                };
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises one PropertyChanged per name, in the order given.
        /// </summary>
        protected void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    /// <summary>
    /// One capture rectangle in fractions of the screen: a Width of 1.0 spans the whole screen
    /// width once ComputeActualPosition scales it. Geometry and group setters raise their own
    /// events before PropertyChanged, which is what BluetoothSettings listens to.
    /// </summary>
    public class CaptureArea : INotifyPropertyChanged
    {
        /// <summary>
        /// Setting a different value raises GroupChanged before PropertyChanged; equal values,
        /// including null to null, raise nothing.
        /// </summary>
        private int? groupId;
        public int? GroupId
        {
            get => this.groupId;
            set
            {
                if (Nullable.Equals(this.groupId, value))
                {
                    return;
                }
                this.groupId = value;
                this.OnGroupIdChanged();
                this.OnPropertyChanged(nameof(GroupId));
            }
        }

        private void OnGroupIdChanged()
        {
            this.GroupChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Device having this CaptureArea instance as a member of one of its CaptureAreaGroups
        /// </summary>
        private ILightDevice owner;
        [JsonIgnore]
        public ILightDevice Owner
        {
            get => this.owner;
            set
            {
                if (Equals(this.owner, value))
                {
                    return;
                }
                this.owner = value;
                this.OnPropertyChanged(nameof(Owner));
            }
        }

        /// <summary>
        /// UI pointer state; excluded from JSON.
        /// </summary>
        private bool isMouseDown;
        [JsonIgnore]
        public bool IsMouseDown
        {
            get => this.isMouseDown;
            set
            {
                if (this.isMouseDown == value)
                {
                    return;
                }
                this.isMouseDown = value;
                this.OnPropertyChanged(nameof(IsMouseDown));
            }
        }

        private int number;
        public int Number
        {
            get => this.number;
            set
            {
                if (this.number == value)
                {
                    return;
                }
                this.number = value;
                this.OnPropertyChanged(nameof(this.Number));
            }
        }

        private bool useEffects;
        public bool UseEffects
        {
            get => this.useEffects;
            set
            {
                if (this.useEffects == value)
                {
                    return;
                }
                this.useEffects = value;
                this.OnPropertyChanged(nameof(this.UseEffects));
            }
        }

        /// <summary>
        /// Starts at 1 rather than 0 for new areas.
        /// </summary>
        private int effectsIndex = 1;
        public int EffectsIndex
        {
            get => this.effectsIndex;
            set
            {
                if (this.effectsIndex == value)
                {
                    return;
                }
                this.effectsIndex = value;
                this.OnPropertyChanged(nameof(this.EffectsIndex));
            }
        }

        /// <summary>
        /// Compared ordinally, so a change of letter case alone still counts as a change.
        /// </summary>
        private string title;
        public string Title
        {
            get => this.title;
            set
            {
                if (string.Equals(this.title, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.title = value;
                this.OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Width, Height, Top and Left each raise SizeChanged before PropertyChanged, and only when
        /// the value really changes.
        /// </summary>
        private double width;
        public double Width
        {
            get => this.width;
            set
            {
                if (this.width == value)
                {
                    return;
                }
                this.width = value;
                this.OnWidthChanged();
                this.OnPropertyChanged(nameof(Width));
            }
        }

        private double height;
        public double Height
        {
            get => this.height;
            set
            {
                if (this.height == value)
                {
                    return;
                }
                this.height = value;
                this.OnHeightChanged();
                this.OnPropertyChanged(nameof(Height));
            }
        }

        private double top;
        public double Top
        {
            get => this.top;
            set
            {
                if (this.top == value)
                {
                    return;
                }
                this.top = value;
                this.OnTopChanged();
                this.OnPropertyChanged(nameof(Top));
            }
        }

        private double left;
        public double Left
        {
            get => this.left;
            set
            {
                if (this.left == value)
                {
                    return;
                }
                this.left = value;
                this.OnLeftChanged();
                this.OnPropertyChanged(nameof(Left));
            }
        }

        /// <summary>
        /// All four geometry handlers raise the same SizeChanged with null args, so listeners
        /// cannot tell which value changed.
        /// </summary>
        public void OnLeftChanged()
        {
            this.SizeChanged?.Invoke(this, null);
        }

        public void OnWidthChanged()
        {
            this.SizeChanged?.Invoke(this, null);
        }

        public void OnHeightChanged()
        {
            this.SizeChanged?.Invoke(this, null);
        }

        public void OnTopChanged()
        {
            this.SizeChanged?.Invoke(this, null);
        }
        /// <summary>
        /// Stores the area as indented JSON under a custom clipboard format name. JsonIgnore
        /// members such as colors, owner, mouse state and ActualPosition are left out. Persisted
        /// fields like Title and GroupId are included, but PasteFromClipboard applies only
        /// geometry.
        /// </summary>
        internal void CopyToClipboard()
        {
            Clipboard.SetData("SHCaptureArea", Newtonsoft.Json.JsonConvert.SerializeObject(this, new Newtonsoft.Json.JsonSerializerSettings { Formatting = Newtonsoft.Json.Formatting.Indented }));
        }
        /// <summary>
        /// Does nothing when the clipboard holds no string under that format name.
        /// </summary>
        internal void PasteFromClipboard()
        {
            var json = Clipboard.GetData("SHCaptureArea") as string;
            if (json != null)
            {
                var ca = json.FromJson<CaptureArea>();
                CopyFrom(ca);
            }
        }

        /// <summary>
        /// Copies only the four geometry values, so title, group, number and effects settings stay
        /// as they are. Each value that differs raises SizeChanged, up to four times. ca must not
        /// be null.
        /// </summary>
        internal void CopyFrom(CaptureArea ca)
        {
            this.Width = ca.Width;
            this.Height = ca.Height;
            this.Top = ca.Top;
            this.Left = ca.Left;
        }

        /// <summary>
        /// Both events are raised with this area as sender and null event args.
        /// </summary>
        public event EventHandler SizeChanged;
        public event EventHandler GroupChanged;

        /// <summary>
        /// Current, processed and final colors all start black and are runtime-only, excluded from
        /// JSON.
        /// </summary>
        private System.Windows.Media.Color currentColor = System.Windows.Media.Colors.Black;
        [JsonIgnore]
        public System.Windows.Media.Color CurrentColor
        {
            get => this.currentColor;
            set
            {
                if (System.Windows.Media.Color.Equals(this.currentColor, value))
                {
                    return;
                }
                this.currentColor = value;
                this.OnPropertyChanged(nameof(CurrentColor));
            }
        }

        private System.Windows.Media.Color processedColor = System.Windows.Media.Colors.Black;
        [JsonIgnore]
        public System.Windows.Media.Color ProcessedColor
        {
            get => this.processedColor;
            set
            {
                if (System.Windows.Media.Color.Equals(this.processedColor, value))
                {
                    return;
                }

                this.processedColor = value;
                this.OnPropertyChanged(nameof(ProcessedColor));
            }
        }

        private System.Windows.Media.Color finalColor = System.Windows.Media.Colors.Black;
        [JsonIgnore]
        public System.Windows.Media.Color FinalColor
        {
            get => this.finalColor;
            set
            {
                if (System.Windows.Media.Color.Equals(this.finalColor, value))
                {
                    return;
                }
                this.finalColor = value;
                this.OnPropertyChanged(nameof(FinalColor));
            }
        }

        /// <summary>
        /// Pixel rectangle of the area; not persisted, and written through the internal setter by
        /// ComputeActualPosition.
        /// </summary>
        private Rectangle actualPosition;
        [JsonIgnore]
        public Rectangle ActualPosition
        {
            get => this.actualPosition;
            internal set
            {
                if (this.actualPosition == value)
                {
                    return;
                }
                this.actualPosition = value;
                this.OnPropertyChanged(nameof(this.ActualPosition));
            }
        }

        /// <summary>
        /// Scales the fractional geometry by the screen size, truncating each value toward zero,
        /// then clips to screenRect. For 1920x1080 at the origin, Left 0.1, Top 0, Width 0.25,
        /// Height 0.2 gives (192, 0, 480, 216). With Left 0.9, x is 1728 and the right edge 2208 is
        /// clipped to 1920, leaving a width of 192. screenRect's X and Y are not added before
        /// clipping, and an area with no overlap becomes an empty rectangle.
        /// </summary>
        public void ComputeActualPosition(Rectangle screenRect)
        {
            var actualRect = new Rectangle(
                (int)(this.Left * screenRect.Width),
                (int)(this.Top * screenRect.Height),
                (int)(this.Width * screenRect.Width),
                (int)(this.Height * screenRect.Height)
            );
            actualRect.Intersect(screenRect);
            this.ActualPosition = actualRect;
        }

        /// <summary>
        /// Runtime-only flag, excluded from JSON.
        /// </summary>
        private bool useWhite;
        [JsonIgnore]
        public bool UseWhite
        { 
            get => this.useWhite;
            set
            {
                if (this.useWhite == value)
                {
                    return;
                }
                this.useWhite = value;
                this.OnPropertyChanged(nameof(UseWhite));
            }
        }

        /// <summary>
        /// Persisted, unlike the runtime-only flags around it.
        /// </summary>
        private AreaKind areaKind;
        public AreaKind AreaKind 
        {
            get => this.areaKind;
            set
            {
                if (this.areaKind == value)
                {
                    return;
                }
                this.areaKind = value;
                this.OnPropertyChanged(nameof(AreaKind));
            }
        }
        /// <summary>
        /// Setter is internal; this is UI hover state and is not saved.
        /// </summary>
        private bool isMouseOver;
        [JsonIgnore]
        public bool IsMouseOver
        {
            get => this.isMouseOver;
            internal set
            {
                if (this.isMouseOver == value)
                {
                    return;
                }
                this.isMouseOver = value;
                this.OnPropertyChanged(nameof(IsMouseOver));
            }
        }


        public CaptureArea()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    /// <summary>
    /// Settings for a serial LED output. The port, baud rate and LED count are saved, while the
    /// connection state, baud list and effects driver are not. It has its own color processor and
    /// correction settings, apart from BluetoothSettings.
    /// </summary>
    public class AdaLightOutputSettings : INotifyPropertyChanged
    {
        private bool isEnabled;
        public bool IsEnabled
        {
            get => this.isEnabled;
            set
            {
                if (this.isEnabled == value)
                {
                    return;
                }
                this.isEnabled = value;
                this.OnPropertyChanged(nameof(IsEnabled));
            }
        }

        private string serialPortName;
        public string SerialPortName
        {
            get => this.serialPortName;
            set
            {
                if (string.Equals(this.serialPortName, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.serialPortName = value;
                this.OnPropertyChanged(nameof(SerialPortName));
            }
        }
        
        /// <summary>
        /// New settings default to 115200 baud.
        /// </summary>
        private int baudRate = 115200;
        public int BaudRate
        {
            get => this.baudRate;
            set
            {
                if (this.baudRate == value)
                {
                    return;
                }
                this.baudRate = value;
                this.OnPropertyChanged(nameof(BaudRate));
            }
        }

        /// <summary>
        /// Shared list used to offer baud choices; excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public int[] StandardBaudRates { get; } = System.IO.Ports.SHSerialPortBase.StandardBaudRates;

        private int ledCount;
        public int LedCount
        {
            get => this.ledCount;
            set
            {
                if (this.ledCount == value)
                {
                    return;
                }
                this.ledCount = value;
                this.OnPropertyChanged(nameof(LedCount));
            }
        }

        /// <summary>
        /// Runtime connection state; not saved.
        /// </summary>
        private bool isConnected;
        [JsonIgnore]
        public bool IsConnected
        {
            get => this.isConnected;
            set
            {
                if (this.isConnected == value)
                {
                    return;
                }
                this.isConnected = value;
                this.OnPropertyChanged(nameof(IsConnected));
            }
        }

        public ColorProcessor ColorProcessor { get; } = new ColorProcessor();
        public SceneCorrectionSettings SceneCorrectionSettings { get; } = new SceneCorrectionSettings();
        public ColorCorrectionSettings ColorCorrectionSettings { get; } = new ColorCorrectionSettings();

        /// <summary>
        /// Separate JSON path from the Bluetooth effects driver, so the two outputs keep their own
        /// effect settings.
        /// </summary>
        [JsonIgnore]
        public RGBLedsDriver EffectsDriver { get; }
            = new RGBLedsDriver("PluginsData\\Common\\SimuLightSettings.AdaEffectsSettings.json");

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    /// <summary>
    /// Immutable pairing of an area group with one System.Drawing color, both set only in the
    /// constructor.
    /// </summary>
    public class ColorResult
    {
        public CaptureAreaGroup AreaGroup { get; }
        public System.Drawing.Color Color { get; }

        public ColorResult(CaptureAreaGroup areaGroup, System.Drawing.Color color)
        {
            this.AreaGroup = areaGroup;
            this.Color = color;
        }
    }
}
