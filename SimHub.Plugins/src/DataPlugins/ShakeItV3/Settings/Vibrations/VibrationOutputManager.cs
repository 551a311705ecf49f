/*
 * Gathers the supported haptic devices into one manager. Each device's settings object is built in
 * a field initializer with an id, a channel count, a device type and two tuning values, then
 * completed by Init with a display name, the shared Settings, a channel count and a frozen icon.
 * Names, Settings and icons are assigned only in Init, so the objects lack them until it has run.
 * ChannelsSettingsEx hands out those same objects in a fixed order, and AllocateOutput turns any
 * one of them into its device-specific output by comparing it against the fields. Most other
 * interface members are constants, nulls or empty bodies, and in this class only FromProfile
 * raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using LanleLio;
using log4net;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    /// <summary>
    /// Holds one settings object per supported haptic device; each is created with its default
    /// channel count here and given its name, icon and shared settings in Init.
    /// </summary>
    public class VibrationOutputManager : OutputManagerBase<VibrationChannelSettings>, IOutputManager, IDeviceOutputManager, INotifyPropertyChanged
    {
        //init in Init(ShakeItSettings settings) call

        public VibrationChannelSettings ArduinoSettings = 
            new ArduinoChannelSettings("Arduino", 12, DeviceType.Arduino, 0, 0);

        /// <summary>
        /// These are public, non-readonly fields: assigning a new object to one changes which
        /// instance ChannelsSettingsEx lists and which one AllocateOutput accepts. Jalnerio passes
        /// 25 and 80 as the last two constructor arguments, and the three pad devices pass 5 and
        /// 10. Every other device passes 0 and 0.
        /// </summary>
        public VibrationChannelSettings JalnerioSettings = 
            new JalnerioChannelSettings("Jalnerio",    2, DeviceType.Jalnerio, 25, 80);

        /// <summary>
        /// The field is typed as the base class but holds an HRSChannelSettings, so HRS-specific
        /// members need a cast.
        /// </summary>
        public VibrationChannelSettings HSRSettings = 
            new HRSChannelSettings("HSR",          1, DeviceType.HSR, 0, 0);

        /// <summary>
        /// Declared as PadChannelSettings, unlike the GameTrix fields below that hold the same
        /// class, so pad members are reachable here without a cast.
        /// </summary>
        public PadChannelSettings ForcefeelSettings = 
            new PadChannelSettings("ForceFeel",      8, DeviceType.ForceFeel, 5, 10);

        /// <summary>
        /// GameTrix and GameTrixJetPad share the PadChannelSettings class and differ only in id,
        /// channel count and DeviceType, so AllocateOutput can tell them apart only by instance.
        /// </summary>
        public VibrationChannelSettings GameTrixSettings = 
            new PadChannelSettings("GameTrix",        6, DeviceType.GameTrix, 5, 10);

        public VibrationChannelSettings GameTrixJetPadSettings = 
            new PadChannelSettings("GameTrixJetPad",  2, DeviceType.GameTrixJetPad, 5, 10);

        public SimagicP1000ChannelSettings SimagicP1000Settings = 
            new SimagicP1000ChannelSettings("SimagicP1000",      3, DeviceType.simagicP1000, 0, 0);

        public SimagicChannelSettings SimagicTBRSSettings = 
            new SimagicChannelSettings("SimagicTBRS",      1, DeviceType.simagicTBRS, 0, 0);

        public SyvatiaChannelSettings SyvatiaChannelSettings = 
            new SyvatiaChannelSettings("SyvatiaCPPLite",      3, DeviceType.SyvatiaCPPLite, 0, 0);

        public VibrationChannelSettings ThreeDRapSettings = 
            new StandardVibrationChannelSettings("3DRap",      4, DeviceType.ThreeDRap, 0, 0);

        /// <summary>
        /// The arguments are outputId, maxChannels, deviceType, threshold and minimumForce, as
        /// VNMChannelSettings passes them to its base; the single channel given here is replaced in
        /// Init.
        /// </summary>
        public VNMChannelSettings VNMChannelSettings = 
            new VNMChannelSettings("VNMPedals", 1, DeviceType.VNM, 0, 0);

        /// <summary>
        /// Kept out of serialization so listeners such as bound UI are never written with the
        /// settings.
        /// </summary>
        [NonSerialized]
        private PropertyChangedEventHandler propertyChanged;

        /// <summary>
        /// Explicit accessors keep handlers in the propertyChanged field. Adding a handler that is
        /// already subscribed adds it a second time, and removing one takes out a single
        /// occurrence.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add => propertyChanged += value;
            remove => propertyChanged -= value;
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The null-conditional call reads the field once, so with no subscribers nothing
            // happens, and a handler removed mid-call cannot cause a null dereference.
            propertyChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Constant; the list always comes from the fixed array built in ChannelsSettingsEx.
        /// </summary>
        [JsonIgnore]
        public bool CanReorderList => false;

        public void SaveDefaultOverride(EffectsContainers.EffectsContainerBase effectsContainerBase)
        {
        }

        public IEnumerable<Plugins.Devices.DeviceSettingControl> GetSettingsControls()
        {
            // As an iterator this returns an empty sequence rather than null, so callers can
            // enumerate it directly.
            yield break;
        }
        
        public EffectsContainers.FrequencyRange HardwareFrequencyRange(EffectsContainers.EffectsContainerBase effectsContainerBase)
        {
            // Gives no frequency range for any container, so anything reading the result has to
            // cope with null.
            return null;
        }

        public void LoadDefaultPlatformSettings(EffectsContainers.EffectsContainerBase effectsContainerBase, ShakeItProfile shakeItProfile)
        {
        }
        
        /// <summary>
        /// Both return null for every container, so this manager supplies neither an embedded
        /// settings control nor a title control.
        /// </summary>
        public Control GetEmbeddedSettingsControlFor(EffectsContainers.EffectsContainerBase effectsContainerBase) => null;
        public Control GetEmbeddedSettingsTitleControlFor(EffectsContainers.EffectsContainerBase effectsContainerBase) => null;

        [JsonIgnore]
        public Control ShakeItProfileTopControl => null;

        [JsonIgnore]
        public Control OutputListLowControl => null;

        /// <summary>
        /// Both Forget overrides are empty, so no device is ever removed from the fixed set held in
        /// the fields.
        /// </summary>
        public override void Forget(ChannelSettingsBase s)
        {
        }

        public override void ForgetAllDisconnected()
        {
        }

        public void Transfer(ChannelSettingsBase sourceDevice, ChannelSettingsBase targetDevice)
        {
        }

        public System.Threading.Tasks.Task Transfer(System.Windows.FrameworkElement dialogOwner, ChannelSettingsBase s)
        {
            // A completed task lets an awaiting caller continue at once; no dialog is shown and
            // nothing is transferred.
            return System.Threading.Tasks.Task.CompletedTask;
        }

        [JsonIgnore]
        public bool HasGlobalOutputSettings => true;
        [JsonIgnore]
        public bool AllowPropertiesExport => true;
        
        [JsonIgnore]
        public bool AllowCustomEffectMap => true;

        /// <summary>
        /// Defaults to false and, being marked JsonIgnore on its property, is not restored from
        /// saved settings.
        /// </summary>
        private bool fromProfile;

        [JsonIgnore]
        public bool FromProfile
        {
            get => fromProfile;
            set
            {
                // Raises PropertyChanged only on a real change, so repeated assignments of the
                // same value cause no UI refresh.
                if (fromProfile == value)
                    return;
                // The field is assigned before the event is raised, so handlers that read
                // FromProfile see the new value.
                fromProfile = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FromProfile)));
            }
        }
        
        /// <summary>
        /// Consistent with RequireInterfaceRestart below, whose body is empty.
        /// </summary>
        [JsonIgnore]
        public bool CanRestartInterfaces => false;
        [JsonIgnore]
        public EffectsContainers.OutputMode OutputMode => EffectsContainers.OutputMode.Motors;
        [JsonIgnore]
        public EffectsContainers.DeviceTarget DeviceTarget => EffectsContainers.DeviceTarget.Generic;
        
        [JsonIgnore]
        public override IEnumerable<ChannelSettingsBase> ChannelsSettingsEx
        {
            get
            {
                // Built fresh on every read and every device is flagged Available each time, so
                // all devices always show as available regardless of connection.
                var channels = new ChannelSettingsBase[] {ArduinoSettings, JalnerioSettings, ForcefeelSettings,
                    GameTrixSettings, GameTrixJetPadSettings, HSRSettings, SimagicP1000Settings, 
                    SimagicTBRSSettings, SyvatiaChannelSettings, ThreeDRapSettings, VNMChannelSettings};
                // Available is set on the shared instances themselves, so the flag stays true on
                // the fields after the read.
                foreach (var d in channels)
                    d.Available = true;
                // The array holds the field objects themselves, not copies, so changes made
                // through it show in the fields and still pass AllocateOutput's reference checks.
                return channels;
            }
        }

        public override bool CanShowOfflineDevices => false;
        
        public bool CanSuspendInterfaces => false;
        /// <summary>
        /// Always reports connected; per-device state is reported by the device settings, such as
        /// VNMChannelSettings.Connected.
        /// </summary>
        [JsonIgnore]
        public bool IsConnected => true;

        /// <summary>
        /// Each device gets the same four steps: a display name, the base's Settings, MaxChannels,
        /// and an icon loaded from a pack URI in the SimHub.Plugins assembly's Resources. Calling
        /// Init again reassigns the same values and replaces every icon with a new BitmapImage.
        /// </summary>
        public void Init(ShakeItSettings settings)
        {
            // Called before the device blocks, which each copy the base's Settings into their
            // device.
            InitBase(settings);

            ArduinoSettings.Name = "Arduino motors and fans";
            ArduinoSettings.Settings = Settings;
            // MaxChannels is reassigned here after construction; this value, not the constructor
            // argument, is what the device ends up with.
            ArduinoSettings.MaxChannels = 12;
            ArduinoSettings._Icon = new BitmapImage(new
                Uri("pack://application:,,,/SimHub.Plugins;component/Resources/ShakeItArduino.png"));
            // Freezing makes the image immutable, so it can be read from threads other than the
            // one that created it.
            ArduinoSettings._Icon.Freeze();

            JalnerioSettings.Name = "Jalnerio pedals (USB only)";
            JalnerioSettings.Settings = Settings;
            // Same as the value given to the constructor; of the eleven devices, only VNM gets a
            // different count in Init.
            JalnerioSettings.MaxChannels = 2;
            JalnerioSettings._Icon = new BitmapImage(new
                Uri("pack://application:,,,/SimHub.Plugins;component/Resources/ShakeItJalnerio.png"));
            JalnerioSettings._Icon.Freeze();

            ForcefeelSettings.Name = "ForceFeel Pad / Next Level Racing HF8 Haptic Gaming Pad";
            ForcefeelSettings.Settings = Settings;
            ForcefeelSettings.MaxChannels = 8;
            ForcefeelSettings._Icon = new BitmapImage(new
                Uri("pack://application:,,,/SimHub.Plugins;component/Resources/ShakeItForceFeel.png"));
            ForcefeelSettings._Icon.Freeze();

            GameTrixSettings.Name = "GameTrix Pad";
            GameTrixSettings.Settings = Settings;
            GameTrixSettings.MaxChannels = 6;
            GameTrixSettings._Icon = new BitmapImage(new
                Uri("pack://application:,,,/SimHub.Plugins;component/Resources/ShakeItGameTrix.png"));
            GameTrixSettings._Icon.Freeze();

            GameTrixJetPadSettings.Name = "GameTrix JetPad";
            GameTrixJetPadSettings.Settings = Settings;
            GameTrixJetPadSettings.MaxChannels = 2;
            GameTrixJetPadSettings._Icon = new BitmapImage(new
                Uri("pack://application:,,,/SimHub.Plugins;component/Resources/ShakeItGameTrixJetPad.png"));
            GameTrixJetPadSettings._Icon.Freeze();

            HSRSettings.Name = "HSIMRACING R’Fun PRO V2";
            HSRSettings.Settings = Settings;
            HSRSettings.MaxChannels = 1;
            HSRSettings._Icon = new BitmapImage(new Uri("pack://application:,,,/SimHub.Plugins;component/Resources/ShakeItHSR.png"));
            HSRSettings._Icon.Freeze();

            SimagicP1000Settings.Name = "Simagic P1000/P2000/P700/P500 Haptic Pedal Reactor (USB only)";
            SimagicP1000Settings.Settings = Settings;
            SimagicP1000Settings.MaxChannels = 3;
            SimagicP1000Settings._Icon = new BitmapImage(new
                Uri("pack://application:,,,/SimHub.Plugins;component/Resources/P1000Reactor.png"));
            SimagicP1000Settings._Icon.Freeze();

            SimagicTBRSSettings.Name = "Simagic TB-RS Haptic (USB only)";
            SimagicTBRSSettings.Settings = Settings;
            SimagicTBRSSettings.MaxChannels = 1;
            SimagicTBRSSettings._Icon = new BitmapImage(new Uri("pack://application:,,,/SimHub.Plugins;component/Resources/TBRS.png"));
            SimagicTBRSSettings._Icon.Freeze();
            
            SyvatiaChannelSettings.Name = "Syvatia CPP.Lite / CPP EVO / CPP Apex";
            SyvatiaChannelSettings.Settings = Settings;
            SyvatiaChannelSettings.MaxChannels = 3;
            SyvatiaChannelSettings._Icon = new BitmapImage(new Uri("pack://application:,,,/SimHub.Plugins;component/Resources/ShakeITSyvatiaCPPLite.png"));
            SyvatiaChannelSettings._Icon.Freeze();

            ThreeDRapSettings.Name = "3DRap Feeling Pro Rumble";
            ThreeDRapSettings.Settings = Settings;
            ThreeDRapSettings.MaxChannels = 4;
            ThreeDRapSettings._Icon = new BitmapImage(new Uri("pack://application:,,,/SimHub.Plugins;component/Resources/Feeling PRO MOTORS.png"));
            ThreeDRapSettings._Icon.Freeze();

            VNMChannelSettings.Name = "VNM Pedals";
            VNMChannelSettings.Settings = Settings;
            // The constructor set one channel for VNM; this raises it to three, matching the three
            // motors the VNM output writes.
            VNMChannelSettings.MaxChannels = 3;
            VNMChannelSettings._Icon = new BitmapImage(new Uri("pack://application:,,,/SimHub.Plugins;component/Resources/VNMHaptic.png"));
            VNMChannelSettings._Icon.Freeze();
        }

        /// <summary>
        /// Matches by reference against the device fields, so only the eleven instances held here
        /// are accepted; any other settings object, including an equal copy, throws.
        /// </summary>
        public override IOutput AllocateOutput(VibrationChannelSettings output)
        {
            // Each branch hands the matched settings object to its output's constructor. For
            // example, GameTrixSettings is a PadChannelSettings like ForcefeelSettings, but it is
            // a different instance, so it fails the ForceFeel check and reaches the GameTrix
            // branch. A null argument fails every check while the fields hold their constructed
            // objects, so it ends in the throw.
            if (output == ArduinoSettings)
                return new ArduinoVibrationOutput(output);
            if (output == JalnerioSettings)
                return new JalnerioVibrationOutput(output);
            if (output == HSRSettings)
                return new HSRFanOutput(output);
            if (output == ForcefeelSettings)
                return new ForceFeelVibrationOutput(output);
            if (output == GameTrixSettings)
                return new GameTrixVibrationOutput(output);
            if (output == GameTrixJetPadSettings)
                return new GameTrixJetPadVibrationOutput(output);
            if (output == SimagicP1000Settings)
                return new SimagicP1000VibrationOutput(output);
            if (output == SimagicTBRSSettings)
                return new SimagicTBRSVibrationOutput(output);
            if (output == SyvatiaChannelSettings)
                return new SyvatiaHapticVibrationOutput(output);
            if (output == ThreeDRapSettings)
                return new ThreeDRapVibrationOutput(output);
            if (output == VNMChannelSettings)
                return new VNMHapticVibrationOutput(output);
            // Reached for settings not held by this manager; callers must pass one of the
            // instances listed in ChannelsSettingsEx.
            throw new Exception("Unsupported");
        }

        /// <summary>
        /// SetGameState, RequireInterfaceRestart and Stop have empty bodies, so none of them
        /// changes this manager or its device settings.
        /// </summary>
        public void SetGameState(bool running)
        {
        }

        public void RequireInterfaceRestart()
        {
        }

        public void Stop()
        {
        }
    }
}
