/*
 * Streams game telemetry as three binary packets through a TurtleBeachV1RaceManager it owns. While
 * a game runs with new data, DataUpdate builds the car, continued-car and race packets from
 * PacketFactories at most once per 25 ms. It converts each packet to bytes and hands it to the
 * manager's Display, and otherwise passes null. Device state and disposal go through that manager,
 * IsSendingData mirrors the connection while sending, and no settings are stored.
 */
using LanleLio;
using GameReaderCommon;
using log4net;
using Newtonsoft.Json.Linq;
using SerialDash;
using SimHub.Plugins.Devices.Registry.Impl.TurtleBeach.Packets;
using SimHub.Plugins.Devices.Registry.Impl.TurtleBeach.UI;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.Devices.Registry.Impl.TurtleBeach
{
    public class TurtleBeachV1Device : DeviceInstance
    {

        TurtleBeachV1RaceManager TurtleBeachV1RaceManager;
        public TurtleBeachV1Device()
        {
            // Reads the virtual Pid, so a subclass override supplies its own id even though this
            // runs in the base constructor.
            TurtleBeachV1RaceManager = new TurtleBeachV1RaceManager()
            {
                Pid = Pid
            };
        }

        public string ConnectString => "Connect your wheel and enter a race to get telemetry sent to your " + productName;

        public string ActiveString => "SimHub is now sending game telemetry to your " + productName;

        public virtual string productName => "V1 Race MFD";

        public virtual int Pid => 0x7077;

        DateTime lastRefresh;
        bool _IsSendingData;
        public bool IsSendingData
        {
            get => _IsSendingData;
            set
            {
                // Raises PropertyChanged only when the value actually changes.
                if (_IsSendingData == value) return;
                _IsSendingData = value;
                OnPropertyChanged(nameof(IsSendingData));
            }
        }

        public override void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            var now = DateTime.UtcNow;
            // Without a running game or new data, Display receives null and IsSendingData drops to
            // false.
            if (data.GameRunning && data.NewData is not null)
            {
                // More than 25 ms must pass between sends. With updates every 16 ms, sends happen
                // at 0, 32 and 64 ms, about 30 per second. The first call always sends because
                // lastRefresh starts at DateTime's default.
                if ((now - lastRefresh).TotalMilliseconds > 25)
                {
                    lastRefresh = now;
                    var carInfoPacket = PacketFactories.GetCarInfoPacket(data, pluginManager.GameManager);
                    ConvertAndSend(carInfoPacket);
                    var carInfoPacket2 = PacketFactories.GetCarInfoPacketContinued(data);
                    ConvertAndSend(carInfoPacket2);
                    var raceInfoPacket = PacketFactories.GetRaceInfoPacket(data);
                    ConvertAndSend(raceInfoPacket);
                    // True only when the base IsConnected reports a connection, although the
                    // packets were handed to the manager either way.
                    IsSendingData = IsConnected;
                }
            }
            else { TurtleBeachV1RaceManager.Display(null); IsSendingData = false; }
        }

        void ConvertAndSend<T>(T packet)
        {
            var packetBytes = Converters.ConvertPacketToByteArray(packet);
            TurtleBeachV1RaceManager.Display(packetBytes);
        }

        public override void End()
        {
            TurtleBeachV1RaceManager.Dispose();
        }

        public override DeviceState GetDeviceState()
        {
            // Reports Scanning until the manager says it is connected.
            if (!TurtleBeachV1RaceManager.IsConnected())
                return DeviceState.Scanning;
            return DeviceState.Connected;
        }

        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            yield break;
        }

        /// <summary>
        /// Nothing is persisted: GetSettings returns null, and SetSettings and LoadDefaultSettings
        /// do nothing.
        /// </summary>
        public override JToken GetSettings(bool forTemplate, bool forDefaultSettings) => null;

        public override IEnumerable<DeviceSettingControl> GetSettingsControls()
        {
            // The only settings control is a V1RaceStatus bound to this device under the "MFD"
            // caption.
            yield return new DeviceSettingControl(new V1RaceStatus
            {
                Device = this,
            }, -1, "MFD", DeviceSettingControlKind.None, false);
        }

        public override void LoadDefaultSettings()
        {
        }

        public override void SetSettings(JToken settings, bool isDefault)
        {
        }
    }
}
