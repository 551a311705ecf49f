namespace LorvoTro.F12024.Packets;
using LorvoTro.F12024.Packets;
using LorvoTro.F12023.Packets;
using GameReaderCommon;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System;
using TaltaZa.Extensions;

/// <summary>
/// Snapshot of the container, copied so that it no longer changes while later packets arrive.
/// </summary>
public class F12024TelemetryContainerEx : CMPacket
{
    public F12024TelemetryContainerEx() { }

    /// <summary>
    /// Throws if any of the core packets has not been received yet, so build it only once
    /// IsComplete returns true.
    /// </summary>
    public F12024TelemetryContainerEx(F12024TelemetryContainer source)
    {
        PacketCarSetupData = source.PacketCarSetupData!.Value;
        PacketMotionData = source.PacketMotionData!.Value;
        PacketSessionData = source.PacketSessionData!.Value;
        PacketParticipantsData = source.PacketParticipantsData!.Value;
        PacketCarTelemetryData = source.PacketCarTelemetryData!.Value;
        PacketCarStatusData = source.PacketCarStatusData!.Value;
        PacketLapData = source.PacketLapData!.Value;
        // The dictionaries and event list are copied under the same lock the receiving side is
        // expected to hold, so the copy does not see a half-made update.
        lock (source.PacketSessionHistoryData)
            PacketSessionHistoryData = source.PacketSessionHistoryData.ToDictionary(
                i => i.Key, i => i.Value);
        PacketMotionExData = source.PacketMotionExData!.Value;

        // The player index from the setup header is the default, but when spectating it is
        // replaced so that every Player field follows the watched car.
        var playerIndex = PacketCarSetupData.m_header.m_playerCarIndex;
        if (PacketSessionData.m_isSpectating > 0)
            playerIndex = PacketSessionData.m_spectatorCarIndex;

        if (source.PacketLobbyInfoData.HasValue)
        {
            PacketLobbyInfoData = source.PacketLobbyInfoData!.Value;
            // Lobby data is optional, so PlayerLobbyInfoData stays default when it has not been
            // received.
            PlayerLobbyInfoData = PacketLobbyInfoData.m_lobbyPlayers[playerIndex];
        }
        if (source.PacketFinalClassificationData.HasValue)
        {
            PacketFinalClassificationData = source.PacketFinalClassificationData!.Value;
        }

        PlayerCarSetup = PacketCarSetupData.m_carSetups[playerIndex];
        PlayerLapData = PacketLapData.m_lapData[playerIndex];
        PlayerParticipantData = PacketParticipantsData.m_participants[playerIndex];
        PlayerCarTelemetryData = PacketCarTelemetryData.m_carTelemetryData[playerIndex];
        PlayerCarStatusData = PacketCarStatusData.m_carStatusData[playerIndex];
        PlayerMotionData = PacketMotionData.m_carMotionData[playerIndex];

        PacketCarDamageData = source.PacketCarDamageData;
        // Damage is a struct that may not have arrived, in which case its array is null.
        if (PacketCarDamageData.m_carDamageData != null) {
            PlayerCarDamageData = PacketCarDamageData.m_carDamageData[playerIndex];
        }
        else
        {
            // With no damage data, a zeroed buffer is converted to give a placeholder instead of
            // leaving the field unset.
            PlayerCarDamageData  = GameReaderCommon.PacketUtilities.ConvertToPacket<CarDamageData>(new byte[System.Runtime.InteropServices.Marshal.SizeOf(typeof(CarDamageData))]);
        }

        lock (source.PacketTyreSetsData)
            PacketTyreSetsData = source.PacketTyreSetsData.ToDictionary(
                i => i.Key, i => i.Value);

        lock (source.EventHistory)
            EventHistory = source.EventHistory.ToList();

        // A car with no tyre-set entry gets a default value whose array is null, and then the
        // fitted set is left default.
        PlayerTyreSetData = PacketTyreSetsData.GetValueOrDefault(playerIndex);
        if (PlayerTyreSetData.m_tyreSetData != null)
        {
            PlayerFittedTyreSetData = PlayerTyreSetData.m_tyreSetData.ItemAtIndexOrDefault(PlayerTyreSetData.m_fittedIdx);
        }
        PacketTimeTrialData = source.PacketTimeTrialData ?? default!;
        // Same rule for lap history: returns default when the car has no entry.
        PlayerLapHistoryData = PacketSessionHistoryData.GetValueOrDefault(playerIndex);
        RaceControlDRSEnabled = source.RaceControlDRSEnabled;
        RedFlagShown = source.RedFlagShown;
        StartLights = source.StartLights;
        // The source starts this with eventType 255, so it is not null before any safety car event
        // arrives.
        LastSafetyCarEvent = source.LastSafetyCarEvent!;
    }

    [DoNotExpose]
    public float sSuspensionVelocityRearLeft
    {
        get
        {
            return PacketMotionExData.m_suspensionVelocity[((int)DamageProperties.WheelIndex.REAR_LEFT)];
        }
    }
    [DoNotExpose]
    public float sSuspensionVelocityRearRight
    {
        get
        {
            return PacketMotionExData.m_suspensionVelocity[((int)DamageProperties.WheelIndex.REAR_RIGHT)];
        }
    }
    [DoNotExpose]
    public float sSuspensionVelocityFrontLeft
    {
        get
        {
            return PacketMotionExData.m_suspensionVelocity[((int)DamageProperties.WheelIndex.FRONT_LEFT)];
        }
    }
    [DoNotExpose]
    public float sSuspensionVelocityFrontRight
    {
        get
        {
            return PacketMotionExData.m_suspensionVelocity[((int)DamageProperties.WheelIndex.FRONT_RIGHT)];
        }
    }
    [DoNotExpose]
    public float sWheelSpeedRearLeft
    {
        get
        {
            return PacketMotionExData.m_wheelSpeed[((int)DamageProperties.WheelIndex.REAR_LEFT)];
        }
    }
    [DoNotExpose]
    public float sWheelSpeedRearRight
    {
        get
        {
            return PacketMotionExData.m_wheelSpeed[((int)DamageProperties.WheelIndex.REAR_RIGHT)];
        }
    }
    [DoNotExpose]
    public float sWheelSpeedFrontLeft
    {
        get
        {
            return PacketMotionExData.m_wheelSpeed[((int)DamageProperties.WheelIndex.FRONT_LEFT)];
        }
    }
    [DoNotExpose]
    public float sWheelSpeedFrontRight
    {
        get
        {
            return PacketMotionExData.m_wheelSpeed[((int)DamageProperties.WheelIndex.FRONT_RIGHT)];
        }
    }
    [DoNotExpose]
    public float cmWorldSpeedX
    {
        get
        {
            return PacketMotionExData.m_localVelocityX;
        }
    }
    [DoNotExpose]
    public float cmWorldSpeedY
    {
        get
        {
            return PacketMotionExData.m_localVelocityY;
        }
    }
    [DoNotExpose]
    public float cmWorldSpeedZ
    {
        get
        {
            return PacketMotionExData.m_localVelocityZ;
        }
    }


    public int StartLights;
    public bool RedFlagShown;
    public bool? RaceControlDRSEnabled;

    public PacketCarDamageData PacketCarDamageData;
    public CarDamageData PlayerCarDamageData;

    /// <summary>
    /// Each saved event is read back through the converter, so it comes back as its typed subclass.
    /// </summary>
    [JsonProperty(ItemConverterType = typeof(F24AbstractEventDataConverter))]
    [DoNotExpose]
    public List<EventData> EventHistory;

    [DoNotExpose]
    public PacketCarSetupData PacketCarSetupData;
    [DoNotExpose]
    public PacketMotionData PacketMotionData;
    public PacketSessionData PacketSessionData;
    public PacketMotionExData PacketMotionExData;
    [DoNotExpose]
    public PacketLapData PacketLapData;
    [DoNotExpose]
    public PacketLobbyInfoData PacketLobbyInfoData;
    [DoNotExpose]
    public PacketParticipantsData PacketParticipantsData;
    public PacketCarTelemetryData PacketCarTelemetryData;
    [DoNotExpose]
    public PacketCarStatusData PacketCarStatusData;
    public PacketFinalClassificationData PacketFinalClassificationData;
    public Dictionary<int, PacketSessionHistoryData> PacketSessionHistoryData = new Dictionary<int, PacketSessionHistoryData>();
    public Dictionary<int, PacketTyreSetsData> PacketTyreSetsData = new Dictionary<int, PacketTyreSetsData>();

    public LapData PlayerLapData;
    public LobbyInfoData PlayerLobbyInfoData;
    public CarSetupData PlayerCarSetup;
    public ParticipantData PlayerParticipantData;
    public CarTelemetryData PlayerCarTelemetryData;
    public CarStatusData PlayerCarStatusData;
    public PacketTyreSetsData PlayerTyreSetData;
    public TyreSetData PlayerFittedTyreSetData;
    public PacketTimeTrialData PacketTimeTrialData;
    public PacketSessionHistoryData PlayerLapHistoryData;
    public CarMotionData PlayerMotionData;
    public EventSafetyCar LastSafetyCarEvent;

    [DoNotExpose]
    public bool IsF1Gearing { get; set; }
}

/// <summary>
/// Holds the latest packet of each kind along with the time it was received.
/// </summary>
public class F12024TelemetryContainer : ICMFIXXXTelemetryContainer
{
    public int StartLights;
    public bool RedFlagShown;
    public bool? RaceControlDRSEnabled;
    /// <summary>
    /// 0xff is returned when no telemetry packet has been received yet.
    /// </summary>
    public int SecondaryPlayerCarIndex { get => PacketCarTelemetryData?.m_header.m_secondaryPlayerCarIndex ?? 0xff; }

    public PacketCarDamageData PacketCarDamageData;
    public PacketCarSetupData? PacketCarSetupData;
    public PacketMotionData? PacketMotionData;
    public PacketSessionData? PacketSessionData;
    public PacketLapData? PacketLapData;
    public PacketEventData? PacketEventData;
    public PacketParticipantsData? PacketParticipantsData;
    public PacketCarTelemetryData? PacketCarTelemetryData;
    public PacketCarStatusData? PacketCarStatusData;
    public PacketLobbyInfoData? PacketLobbyInfoData;
    public PacketMotionExData? PacketMotionExData;
    public PacketTimeTrialData? PacketTimeTrialData;

    public DateTime PacketTyreSetsDataReceived = default!;
    public DateTime PacketMotionExDataReceived = default!;
    public DateTime PacketCarSetupDataReceived = default!;
    public DateTime PacketMotionDataReceived = default!;
    public DateTime PacketSessionDataReceived = default!;
    public DateTime PacketLapDataReceived = default!;
    public DateTime PacketEventDataReceived = default!;
    public DateTime PacketParticipantsDataReceived = default!;
    public DateTime PacketCarTelemetryDataReceived = default!;
    public DateTime PacketCarStatusDataReceived = default!;
    public DateTime PacketCarDamageDataReceived = default!;
    public DateTime PacketSessionHistoryDataReceived = default!;
    public DateTime PacketTimeTrialDataReceived = default!;
    private bool HasBeenValid = false;

    public bool IsComplete()
    {
        // A packet counts only if it arrived within the last 120 seconds. Lobby, event, damage,
        // history, tyre-set and time-trial packets are not required.
        DateTime epoch = DateTime.UtcNow.AddSeconds(-120d);
        bool res = PacketCarSetupDataReceived > epoch
               && PacketMotionDataReceived > epoch
               && PacketSessionDataReceived > epoch
               && PacketLapDataReceived > epoch
               && PacketParticipantsDataReceived > epoch
               && PacketCarTelemetryDataReceived > epoch
               && PacketCarStatusDataReceived > epoch
               && PacketMotionExDataReceived > epoch;
        // Once true, this flag stays true for the life of the container.
        HasBeenValid = res || HasBeenValid;
        // While the game is paused packets may stop arriving, so a container that was valid once
        // still counts as complete even after the 120 seconds pass.
        if (HasBeenValid && this.PacketSessionData!.Value.m_gamePaused > 0) return true;
        return res;
    }

    public DateTime PacketLobbyInfoDataReceived = default!;
    public PacketFinalClassificationData? PacketFinalClassificationData = default!;
    public DateTime PacketFinalClassificationReceived = default!;

    public List<EventData> EventHistory { get; } = new List<EventData>();
    public EventSafetyCar LastSafetyCarEvent = new EventSafetyCar()
    {
        eventType = 255
    };
    public Dictionary<int, PacketSessionHistoryData> PacketSessionHistoryData = new Dictionary<int, PacketSessionHistoryData>();
    public Dictionary<int, PacketTyreSetsData> PacketTyreSetsData = new Dictionary<int, PacketTyreSetsData>();
}
