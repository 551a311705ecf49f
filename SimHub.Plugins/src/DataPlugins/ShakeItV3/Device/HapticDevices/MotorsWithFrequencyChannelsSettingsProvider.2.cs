/*
 * Drives a haptic pedal device from ShakeIt channel values. The constructor fixes the channel
 * list, SetSettings supplies the shared settings that PedalsSettings is fetched from on each read,
 * and UpdateOutput runs on each update. It turns each channel's frequency and gain into a
 * MotorStates frame and sends it to a device manager created on first need. Per channel, the frame
 * is gated by pedal pressure, read from the device's own axes or from an assigned external axis,
 * and overridden while a test pulse runs. Subclasses change the device by overriding the channel
 * list, capability flags, frequency range and CreateManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LanleLio;
using GameReaderCommon.Enums;
using SimHub.BitmapDisplay.AlnoNor;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices.UI;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.Devices;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices;

public partial class MotorsWithFrequencyChannelsSettingsProvider<TSettings> : IShakeItChannelsInfoProvider, IChannelsSettingsProvider, INotifyPropertyChanged
    where TSettings : HapticSettingsBase, new()
{
    /// <summary>
    /// Created on first need by EnsureManager and set back to null by Stop, so it may be null
    /// between those points.
    /// </summary>
    private IUSBGenericManagerSerial<MotorStates> _manager;
    protected List<ChannelInformation> channels;
    private ShakeItSettings _shakeItSettings;
    private bool _isConnected;

    /// <summary>
    /// Forces a mode when the device supports only one kind of blocking axis; with both (a real
    /// choice) or neither, the stored mode is kept. Example: a subclass that turns off external
    /// blocking gets Native whatever was saved.
    /// </summary>
    public BlockingMode GetForcedBlockingMode(BlockingMode blockingModeOriginal)
    {
        if (!HasBlockingChoice && CanBlockWithExternalAxis)
            return BlockingMode.External;
        if (!HasBlockingChoice && CanBlockWithInternalAxis)
            return BlockingMode.Native;
        return blockingModeOriginal;
    }

    public virtual bool DisplaySerial => true;
    public virtual bool CanReverse => true;
    public virtual bool CanBlockWithExternalAxis => true;
    public virtual bool CanBlockWithInternalAxis => true;
    public bool CanBlock => CanBlockWithExternalAxis || CanBlockWithInternalAxis;
    public bool HasBlockingChoice => CanBlockWithExternalAxis && CanBlockWithInternalAxis;
    /// <summary>
    /// The same key for every subclass, since it is not virtual.
    /// </summary>
    public string DefaultSettingsKey => "SimagicReactors";
    public virtual bool ShowNativeSupportWarning => true;
    public virtual string InformationBanner => null;


    /// <summary>
    /// Called from the base constructor before any subclass constructor body runs, so overrides
    /// must not depend on subclass fields. The order matters: UpdateOutput uses the list index as
    /// both the channel and the pedal settings index.
    /// </summary>
    protected virtual List<ChannelInformation> GetChannelsList()
    {
        return new List<ChannelInformation>
        {
            new() { Name = "Clutch" },
            new() { Name = "Brake" },
            new() { Name = "Throttle" },
        };
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public MotorsWithFrequencyChannelsSettingsProvider()
    {
        channels = GetChannelsList();
    }

    public IEnumerable<DeviceSettingControl> GetSettingsControls()
    {
        // Yields a single hardware settings page bound to the current PedalsSettings instance.
        yield return new DeviceSettingControl(new HapticSettingsUI { SimagicHapticSettings = PedalsSettings }, 1,
            "Hardware settings", DeviceSettingControlKind.None, false);
    }


    public string RequestedSerial
    {
        get => PedalsSettings.SerialNumber;
        set
        {
            if (string.Equals(RequestedSerial, value, StringComparison.Ordinal)) return;
            PedalsSettings.SerialNumber = value;
            NotifyChange(() => RequestedSerial);
        }
    }

    public bool UseRequestedSerial
    {
        get => PedalsSettings.UseRequestedSerial;
        set
        {
            if (UseRequestedSerial == value) return;
            PedalsSettings.UseRequestedSerial = value;
            NotifyChange(() => UseRequestedSerial);
        }
    }

    /// <summary>
    /// Fetched from the store and re-bound to this provider's channel list and to this provider on
    /// every read, so SetSettings must be called first or ShakeItSettings is null here.
    /// </summary>
    public TSettings PedalsSettings => (TSettings)ShakeItSettings.SettingsStore.GetSettings<TSettings>()
        .SetChannels(channels)
        .SetProvider(this);


    /// <summary>
    /// Ignores the manager and returns the shared list itself.
    /// </summary>
    public List<ChannelInformation> GetChannels(MotorsWithFrequencyOutputManagerBase manager)
    {
        return channels;
    }

    public ChannelActivation CreateDefaultActivationFor(FFBPlacement placement,
        MotorsWithFrequencyOutputManagerBase manager)
    {
        // Every placement starts enabled.
        return new ChannelActivation { IsEnabled = true };
    }

    public void LoadDefaultPlatformSettings(EffectsContainerBase effectsContainerBase, ShakeItProfile shakeItProfile)
    {
        // Switches to Mono only when such an aggregate exists; otherwise the aggregation mode is
        // left unchanged.
        if (effectsContainerBase.EffectsAggregates.Any(i => i.Key == "Mono"))
        {
            effectsContainerBase.AggregationMode = "Mono";
        }
    }


    public void SetSettings(ShakeItSettings shakeItSettings)
    {
        ShakeItSettings = shakeItSettings;
    }

    public ShakeItSettings ShakeItSettings
    {
        get => _shakeItSettings;
        private set
        {
            if (Equals(_shakeItSettings, value)) return;
            _shakeItSettings = value;
            // Notifies the properties that read through these settings, so bindings refresh when
            // the settings object changes.
            NotifyChange(() => PedalsSettings);
            NotifyChange(() => RequestedSerial);
            NotifyChange(() => UseRequestedSerial);
            NotifyChange(() => ShakeItSettings);
        }
    }

    public void UpdateOutput(Dictionary<int, ChannelValue> values)
    {
        EnsureManager();
        // Read once per update, because each read of PedalsSettings fetches and re-binds it.
        var settings = PedalsSettings;
        // Reversing applies only where the subclass allows it; then channel i reads native axis 2
        // - i, so channel 0 reads axis 2 and channel 2 reads axis 0.
        var reverse = settings.IsInverted && CanReverse;

        // A null serial is passed when serial selection is off or not shown.
        if (DisplaySerial) _manager.SetSerialNumber(UseRequestedSerial ? RequestedSerial : null);
        else _manager.SetSerialNumber(null);

        var states = new MotorStates();
        for (var i = 0; i < channels.Count; i++)
        {
            var pedalsSettings = settings.GetPedalsSettings(i);
            var value = 1d;

            var axisStatesDevice = _manager?.GetCurrentDriver() as IAxisStatesDevice;
            if (pedalsSettings.BlockingMode == BlockingMode.Native)
            {
                var axisStates = axisStatesDevice?.AxisStates;
                // Missing axis data counts as fully pressed (1), so the channel is not blocked for
                // lack of a reading.
                value = axisStates != null ? axisStates.ElementAtOrDefault(reverse ? 2 - i : i) : 1d;
            }
            else
            {
                // A null reading from the external axis also counts as fully pressed.
                value = pedalsSettings.ExternalAxis.GetValue() ?? 1d;
            }

            // The native reading is stored for display even in External mode, falling back to 0.
            pedalsSettings.CurrentNativeValue =
                axisStatesDevice?.AxisStates?.ElementAtOrDefault(reverse ? 2 - i : i) ?? 0;

            // MinimumPressure is a percentage: the default 2 gives a threshold of 0.02, so a
            // reading of 0.015 blocks the channel unless BlockEffectsWhenNotPressed is off.
            pedalsSettings.AxisActive = value > pedalsSettings.MinimumPressure / 100
                                        || pedalsSettings.BlockEffectsWhenNotPressed == false;

            // When inactive, the slot keeps what the new MotorStates holds, so no gain from values
            // reaches this motor.
            if (pedalsSettings.AxisActive)
            {
                states.States[i] = new MotorState
                {
                    Frequency = (int)(values.GetValueOrDefault(i, null)?.Frequency ?? 0),
                    Gain = pedalsSettings.ApplyFilter(values.GetValueOrDefault(i, null)?.Gain ?? 0)
                };
            }

            // Checked after the pressure gate, so a running test pulse overrides it; TestingGain
            // 100 becomes gain 1 before the correction curve.
            if (pedalsSettings.IsTesting)
            {
                states.States[i] = new MotorState
                {
                    Frequency = pedalsSettings.TestingFrequency,
                    Gain = pedalsSettings.ApplyFilter(pedalsSettings.TestingGain / 100)
                };
            }

            // Records the gain actually placed in the frame, whether from values, a test pulse or
            // the untouched slot.
            pedalsSettings.LastValue = states.States[i].Gain;
        }

        _manager.Display(states);

        // The connection state is refreshed after each send, so IsConnected follows the manager
        // without separate polling.
        UpdateIsConnected();
    }

    private void EnsureManager()
    {
        if (_manager == null)
        {
            _manager = CreateManager();
        }
    }

    protected virtual IUSBGenericManagerSerial<MotorStates> CreateManager()
    {
        return new SimagicP1000Manager();
    }

    public void Stop()
    {
        _manager?.Dispose();
        // Clearing the field lets EnsureManager build a fresh manager on the next update or serial
        // lookup; IsConnected then drops to false.
        _manager = null;

        UpdateIsConnected();
    }

    private void UpdateIsConnected()
    {
        IsConnected = _manager?.IsConnected() ?? false;
    }

    public bool IsConnected
    {
        get => _isConnected;
        private set
        {
            if (_isConnected == value) return;
            _isConnected = value;
            NotifyChange(() => IsConnected);
        }
    }

    public virtual FrequencyRange HardwareFrequencyRange()
    {
        // Default range of 10 to 50; subclasses override it, and PedalSettings reads its bounds
        // for the frequency limits.
        return new FrequencyRange(10, 50, true);
    }

    public IEnumerable<string> GetSerialNumbers()
    {
        // Creates the manager if needed, so serials can be listed before any output is sent.
        EnsureManager();
        return _manager.GetSerialNumbers();
    }
}
