// Stand-in for the outside library ksBroadcastingNetwork (the game's broadcasting SDK client): the
// broadcasting protocol as the ACC reader uses it. Builds the outbound requests and decodes the
// inbound messages (little-endian; strings are a ushort length followed by UTF-8 bytes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ksBroadcastingNetwork.Structs;

namespace ksBroadcastingNetwork
{
    public delegate void ConnectionStateChangedDelegate(int connectionId, bool connectionSuccess, bool isReadonly, string error);
    public delegate void TrackDataUpdateDelegate(string sender, TrackData trackUpdate);
    public delegate void EntryListUpdateDelegate(string sender, CarInfo car, IReadOnlyList<CarInfo> entries);
    public delegate void EntryListResetDelegate(string sender, IReadOnlyList<CarInfo> entries);
    public delegate void RealtimeUpdateDelegate(string sender, RealtimeUpdate update);
    public delegate void RealtimeCarUpdateDelegate(string sender, RealtimeCarUpdate carUpdate);
    public delegate void BroadcastingEventDelegate(string sender, BroadcastingEvent evt);

    /// <summary>
    /// This class builds only the connect, disconnect, entry list and track data requests. The
    /// ksBroadcastingNetwork class can also send focus, camera, HUD page and instant replay
    /// requests.
    /// </summary>
    public class BroadcastingNetworkProtocol
    {
        public const int BROADCASTING_PROTOCOL_VERSION = 4;

        private readonly string connectionIdentifier;
        private readonly Action<byte[]> send;
        private readonly List<CarInfo> entryListCars = new List<CarInfo>();
        private DateTime lastEntrylistRequest = DateTime.MinValue;

        public BroadcastingNetworkProtocol(string connectionIdentifier, Action<byte[]> send)
        {
            this.connectionIdentifier = connectionIdentifier;
            this.send = send;
        }

        public int ConnectionId { get; private set; } = -1;

        public event ConnectionStateChangedDelegate OnConnectionStateChanged;
        public event TrackDataUpdateDelegate OnTrackDataUpdate;
        public event EntryListUpdateDelegate OnEntrylistUpdate;
        public event EntryListResetDelegate OnEntrylistReset;
        public event RealtimeUpdateDelegate OnRealtimeUpdate;
        public event RealtimeCarUpdateDelegate OnRealtimeCarUpdate;
        public event BroadcastingEventDelegate OnBroadcastingEvent;

        internal void RaiseConnectionLost(string error)
        {
            var id = ConnectionId;
            ConnectionId = -1;
            OnConnectionStateChanged?.Invoke(id, false, false, error);
        }

        public void ProcessMessage(BinaryReader br)
        {
            var messageType = (InboundMessageTypes)br.ReadByte();
            switch (messageType)
            {
                case InboundMessageTypes.REGISTRATION_RESULT:
                    {
                        ConnectionId = br.ReadInt32();
                        var connectionSuccess = br.ReadByte() > 0;
                        var isReadonly = br.ReadByte() == 0;
                        var errMsg = ReadString(br);
                        // A failed registration resets the id to -1 here and asks for no data. The
                        // ksBroadcastingNetwork handler keeps the id it read and requests the
                        // entry list and track data either way.
                        if (!connectionSuccess)
                            ConnectionId = -1;
                        OnConnectionStateChanged?.Invoke(ConnectionId, connectionSuccess, isReadonly, errMsg);
                        if (connectionSuccess)
                        {
                            RequestEntryList();
                            RequestTrackData();
                        }
                        break;
                    }
                case InboundMessageTypes.ENTRY_LIST:
                    {
                        entryListCars.Clear();
                        br.ReadInt32(); // connection id
                        var carEntryCount = br.ReadUInt16();
                        for (var i = 0; i < carEntryCount; i++)
                            entryListCars.Add(new CarInfo(br.ReadUInt16()));
                        OnEntrylistReset?.Invoke(connectionIdentifier, entryListCars.ToList());
                        break;
                    }
                case InboundMessageTypes.ENTRY_LIST_CAR:
                    {
                        var carId = br.ReadUInt16();
                        var carInfo = entryListCars.SingleOrDefault(x => x.CarIndex == carId);
                        // An unknown car is still decoded and reported here, though it is not
                        // added to the list. ksBroadcastingNetwork drops such an update without
                        // raising OnEntrylistUpdate.
                        if (carInfo == null)
                        {
                            // A car the entry list does not hold: the list is stale.
                            RequestEntryListThrottled();
                            carInfo = new CarInfo(carId);
                        }
                        carInfo.CarModelType = br.ReadByte();
                        carInfo.TeamName = ReadString(br);
                        carInfo.RaceNumber = br.ReadInt32();
                        carInfo.CupCategory = br.ReadByte();
                        carInfo.CurrentDriverIndex = br.ReadByte();
                        carInfo.Nationality = br.ReadUInt16();
                        carInfo.Drivers.Clear();
                        var driversOnCarCount = br.ReadByte();
                        for (var di = 0; di < driversOnCarCount; di++)
                        {
                            carInfo.Drivers.Add(new DriverInfo
                            {
                                FirstName = ReadString(br),
                                LastName = ReadString(br),
                                ShortName = ReadString(br),
                                Category = (DriverCategory)br.ReadByte(),
                                Nationality = br.ReadUInt16(),
                            });
                        }
                        OnEntrylistUpdate?.Invoke(connectionIdentifier, carInfo, entryListCars.ToList());
                        break;
                    }
                case InboundMessageTypes.REALTIME_UPDATE:
                    {
                        var update = new RealtimeUpdate
                        {
                            EventIndex = br.ReadUInt16(),
                            SessionIndex = br.ReadUInt16(),
                            SessionType = (RaceSessionType)br.ReadByte(),
                            Phase = (SessionPhase)br.ReadByte(),
                        };
                        update.SessionTime = TimeSpan.FromMilliseconds(br.ReadSingle());
                        update.SessionEndTime = TimeSpan.FromMilliseconds(br.ReadSingle());
                        update.FocusedCarIndex = br.ReadInt32();
                        update.ActiveCameraSet = ReadString(br);
                        update.ActiveCamera = ReadString(br);
                        update.CurrentHudPage = ReadString(br);
                        update.IsReplayPlaying = br.ReadByte() > 0;
                        if (update.IsReplayPlaying)
                        {
                            update.ReplaySessionTime = br.ReadSingle();
                            update.ReplayRemainingTime = br.ReadSingle();
                        }
                        update.TimeOfDay = TimeSpan.FromMilliseconds(br.ReadSingle());
                        update.AmbientTemp = br.ReadByte();
                        update.TrackTemp = br.ReadByte();
                        update.Clouds = br.ReadByte() / 10.0f;
                        update.RainLevel = br.ReadByte() / 10.0f;
                        update.Wetness = br.ReadByte() / 10.0f;
                        update.BestSessionLap = ReadLap(br);
                        OnRealtimeUpdate?.Invoke(connectionIdentifier, update);
                        break;
                    }
                case InboundMessageTypes.REALTIME_CAR_UPDATE:
                    {
                        var carUpdate = new RealtimeCarUpdate
                        {
                            CarIndex = br.ReadUInt16(),
                            DriverIndex = br.ReadUInt16(),
                            DriverCount = br.ReadByte(),
                            Gear = br.ReadByte() - 2,
                            WorldPosX = br.ReadSingle(),
                            WorldPosY = br.ReadSingle(),
                            Yaw = br.ReadSingle(),
                            CarLocation = (CarLocationEnum)br.ReadByte(),
                            Kmh = br.ReadUInt16(),
                            Position = br.ReadUInt16(),
                            CupPosition = br.ReadUInt16(),
                            TrackPosition = br.ReadUInt16(),
                            SplinePosition = br.ReadSingle(),
                            Laps = br.ReadUInt16(),
                            Delta = br.ReadInt32(),
                        };
                        carUpdate.BestSessionLap = ReadLap(br);
                        carUpdate.LastLap = ReadLap(br);
                        carUpdate.CurrentLap = ReadLap(br);

                        var carEntry = entryListCars.FirstOrDefault(x => x.CarIndex == carUpdate.CarIndex);
                        if (carEntry == null || carEntry.Drivers.Count != carUpdate.DriverCount)
                        {
                            // Unknown car or driver change: the entry list is asked again.
                            RequestEntryListThrottled();
                        }
                        carUpdate.CarEntry = carEntry;
                        // Cars are only reported once the entry list names them with their drivers.
                        if (carEntry != null && carEntry.Drivers.Count > carUpdate.DriverIndex)
                            OnRealtimeCarUpdate?.Invoke(connectionIdentifier, carUpdate);
                        break;
                    }
                case InboundMessageTypes.TRACK_DATA:
                    {
                        br.ReadInt32(); // connection id
                        var trackData = new TrackData
                        {
                            TrackName = ReadString(br),
                            TrackId = br.ReadInt32(),
                        };
                        var trackMeters = br.ReadInt32();
                        trackData.TrackMeters = trackMeters > 0 ? trackMeters : -1;
                        var cameraSetCount = br.ReadByte();
                        for (var camSet = 0; camSet < cameraSetCount; camSet++)
                        {
                            var camSetName = ReadString(br);
                            var cameras = new List<string>();
                            var cameraCount = br.ReadByte();
                            for (var cam = 0; cam < cameraCount; cam++)
                                cameras.Add(ReadString(br));
                            trackData.CameraSets[camSetName] = cameras;
                        }
                        var hudPages = new List<string>();
                        var hudPagesCount = br.ReadByte();
                        for (var i = 0; i < hudPagesCount; i++)
                            hudPages.Add(ReadString(br));
                        trackData.HUDPages = hudPages;
                        OnTrackDataUpdate?.Invoke(connectionIdentifier, trackData);
                        break;
                    }
                case InboundMessageTypes.BROADCASTING_EVENT:
                    {
                        var evt = new BroadcastingEvent
                        {
                            Type = (BroadcastingCarEventType)br.ReadByte(),
                            Msg = ReadString(br),
                            TimeMs = br.ReadInt32(),
                            CarId = br.ReadInt32(),
                        };
                        evt.CarData = entryListCars.FirstOrDefault(x => x.CarIndex == evt.CarId);
                        OnBroadcastingEvent?.Invoke(connectionIdentifier, evt);
                        break;
                    }
            }
        }

        private static LapInfo ReadLap(BinaryReader br)
        {
            var lap = new LapInfo();
            lap.LaptimeMS = br.ReadInt32();
            lap.CarIndex = br.ReadUInt16();
            lap.DriverIndex = br.ReadUInt16();
            var splitCount = br.ReadByte();
            for (var i = 0; i < splitCount; i++)
                lap.Splits.Add(br.ReadInt32());
            lap.IsInvalid = br.ReadByte() > 0;
            lap.IsValidForBest = br.ReadByte() > 0;
            var isOutlap = br.ReadByte() > 0;
            var isInlap = br.ReadByte() > 0;
            lap.Type = isOutlap ? LapType.Outlap : isInlap ? LapType.Inlap : LapType.Regular;

            // int.MaxValue stands for "no time".
            for (var i = 0; i < lap.Splits.Count; i++)
                if (lap.Splits[i] == int.MaxValue)
                    lap.Splits[i] = null;
            if (lap.LaptimeMS == int.MaxValue)
                lap.LaptimeMS = null;
            // Laps always carry three splits.
            while (lap.Splits.Count < 3)
                lap.Splits.Add(null);
            return lap;
        }

        public static string ReadString(BinaryReader br)
        {
            var length = br.ReadUInt16();
            return Encoding.UTF8.GetString(br.ReadBytes(length));
        }

        public static void WriteString(BinaryWriter bw, string s)
        {
            var bytes = Encoding.UTF8.GetBytes(s ?? string.Empty);
            bw.Write((ushort)bytes.Length);
            bw.Write(bytes);
        }

        public void RequestConnection(string displayName, string connectionPassword, int msRealtimeUpdateInterval, string commandPassword)
        {
            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms))
            {
                bw.Write((byte)OutboundMessageTypes.REGISTER_COMMAND_APPLICATION);
                bw.Write((byte)BROADCASTING_PROTOCOL_VERSION);
                WriteString(bw, displayName);
                WriteString(bw, connectionPassword);
                bw.Write(msRealtimeUpdateInterval);
                WriteString(bw, commandPassword);
                bw.Flush();
                send(ms.ToArray());
            }
        }

        public void Disconnect()
        {
            SendConnectionMessage(OutboundMessageTypes.UNREGISTER_COMMAND_APPLICATION);
        }

        public void RequestEntryList()
        {
            lastEntrylistRequest = DateTime.Now;
            SendConnectionMessage(OutboundMessageTypes.REQUEST_ENTRY_LIST);
        }

        public void RequestTrackData()
        {
            SendConnectionMessage(OutboundMessageTypes.REQUEST_TRACK_DATA);
        }

        private void RequestEntryListThrottled()
        {
            if ((DateTime.Now - lastEntrylistRequest).TotalSeconds > 1)
                RequestEntryList();
        }

        private void SendConnectionMessage(OutboundMessageTypes type)
        {
            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms))
            {
                bw.Write((byte)type);
                bw.Write(ConnectionId);
                bw.Flush();
                send(ms.ToArray());
            }
        }
    }
}
