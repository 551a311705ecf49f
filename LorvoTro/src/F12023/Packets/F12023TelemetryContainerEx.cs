/*
 * Builds a snapshot from a live F12023TelemetryContainer. The constructor copies each stored
 * packet and takes copies of the shared dictionaries and event list while holding their locks. It
 * then picks out the entries for the followed car: the player's own car, or the spectated car when
 * the session reports spectating. The expression-bodied properties read from the copied motion-ex
 * packet rather than from the live container. The JsonProperty attribute makes Newtonsoft
 * serialize each event list item through F23AbstractEventDataConverter.
 */
using System.Collections.Generic;
using System.Linq;
using LorvoTro.F12023.Packets;
using GameReaderCommon;
using Newtonsoft.Json;
using TaltaZa.Extensions;

namespace LorvoTro.F12023.Packets;

public class F12023TelemetryContainerEx : CMPacket
{
    /// <summary>
    /// The four-element wheel arrays are read rear-left, rear-right, front-left, front-right,
    /// following the index each accessor below uses.
    /// </summary>
    [DoNotExpose]
    public float sSuspensionVelocityRearLeft => PacketMotionExData.m_suspensionVelocity[0];

    [DoNotExpose]
    public float sSuspensionVelocityRearRight => PacketMotionExData.m_suspensionVelocity[1];

    [DoNotExpose]
    public float sSuspensionVelocityFrontLeft => PacketMotionExData.m_suspensionVelocity[2];

    [DoNotExpose]
    public float sSuspensionVelocityFrontRight => PacketMotionExData.m_suspensionVelocity[3];

    [DoNotExpose]
    public float sWheelSpeedRearLeft => PacketMotionExData.m_wheelSpeed[0];

    [DoNotExpose]
    public float sWheelSpeedRearRight => PacketMotionExData.m_wheelSpeed[1];

    [DoNotExpose]
    public float sWheelSpeedFrontLeft => PacketMotionExData.m_wheelSpeed[2];

    [DoNotExpose]
    public float sWheelSpeedFrontRight => PacketMotionExData.m_wheelSpeed[3];

    [DoNotExpose]
    public float cmWorldSpeedX => PacketMotionExData.m_localVelocityX;

    [DoNotExpose]
    public float cmWorldSpeedY => PacketMotionExData.m_localVelocityY;

    [DoNotExpose]
    public float cmWorldSpeedZ => PacketMotionExData.m_localVelocityZ;

    public PacketCarDamageData PacketCarDamageData;

    [DoNotExpose]
    public bool IsF1Gearing { get; set; } = false;

    public PacketMotionExData PacketMotionExData;

    public PacketTyreSetsData PlayerTyreSetData;

    public TyreSetData PlayerFittedTyreSetData;

    public PacketSessionData PacketSessionData;

    [DoNotExpose]
    public PacketMotionData PacketMotionData;

    public CarDamageData PlayerCarDamageData;

    public PacketSessionHistoryData PlayerLapHistoryData;

    public CarMotionData PlayerMotionData;

    [DoNotExpose]
    public PacketLapData PacketLapData;

    [DoNotExpose]
    public PacketLobbyInfoData PacketLobbyInfoData;

    public PacketFinalClassificationData PacketFinalClassificationData;

    public LapData PlayerLapData;

    [DoNotExpose]
    public PacketParticipantsData PacketParticipantsData;

    public ParticipantData PlayerParticipantData;

    public PacketCarTelemetryData PacketCarTelemetryData;

    public CarTelemetryData PlayerCarTelemetryData;

    [DoNotExpose]
    public PacketCarStatusData PacketCarStatusData;

    public CarStatusData PlayerCarStatusData;

    public LobbyInfoData PlayerLobbyInfoData;

    [DoNotExpose]
    public PacketCarSetupData PacketCarSetupData;

    public CarSetupData PlayerCarSetup;

    [JsonProperty(ItemConverterType = typeof(F23AbstractEventDataConverter))]
    [DoNotExpose]
    public List<EventData> EventHistory;

    public Dictionary<int, PacketSessionHistoryData> PacketSessionHistoryData = new Dictionary<int, PacketSessionHistoryData>();

    public Dictionary<int, PacketTyreSetsData> PacketTyreSetsData = new Dictionary<int, PacketTyreSetsData>();

    public bool? RaceControlDRSEnabled;
    public bool RedFlagShown;
    public int StartLights;

    /// <summary>
    /// Leaves every field at its default, with the two dictionaries empty.
    /// </summary>
    public F12023TelemetryContainerEx()
    {
        
    }

    /// <summary>
    /// The source must already hold setup, motion, session, participants, telemetry, status, lap
    /// and motion-ex packets, since reading Value on an empty nullable throws
    /// InvalidOperationException; lobby and final classification data are optional and checked with
    /// HasValue.
    /// </summary>
    public F12023TelemetryContainerEx(F12023TelemetryContainer source)
    {
        PacketCarSetupData = source.PacketCarSetupData.Value;
        PacketMotionData = source.PacketMotionData.Value;
        PacketSessionData = source.PacketSessionData.Value;
        PacketParticipantsData = source.PacketParticipantsData.Value;
        PacketCarTelemetryData = source.PacketCarTelemetryData.Value;
        PacketCarStatusData = source.PacketCarStatusData.Value;
        PacketLapData = source.PacketLapData.Value;
        // Each shared collection is copied while locked, so the copy never enumerates it while
        // code holding the same lock changes it; entries added to the source later do not affect
        // this snapshot.
        lock (source.PacketSessionHistoryData)
        {
            PacketSessionHistoryData = source.PacketSessionHistoryData.ToDictionary(i => i.Key, i => i.Value);
        }
        PacketMotionExData = source.PacketMotionExData.Value;

        // Example: the header names car 0 as the player, but while spectating with
        // m_spectatorCarIndex 7, every Player field below is taken from index 7.
        byte playerCarIndex = PacketCarSetupData.m_header.m_playerCarIndex;
        if (PacketSessionData.m_isSpectating > 0)
        {
            playerCarIndex = PacketSessionData.m_spectatorCarIndex;
        }

        if (source.PacketLobbyInfoData.HasValue)
        {
            PacketLobbyInfoData = source.PacketLobbyInfoData.Value;
            PlayerLobbyInfoData = PacketLobbyInfoData.m_lobbyPlayers[playerCarIndex];
        }
        if (source.PacketFinalClassificationData.HasValue)
        {
            PacketFinalClassificationData = source.PacketFinalClassificationData.Value;
        }

        PlayerCarSetup = PacketCarSetupData.m_carSetups[playerCarIndex];

        PlayerLapData = PacketLapData.m_lapData[playerCarIndex];

        PlayerParticipantData = PacketParticipantsData.m_participants[playerCarIndex];

        PlayerCarTelemetryData = PacketCarTelemetryData.m_carTelemetryData[playerCarIndex];

        PlayerCarStatusData = PacketCarStatusData.m_carStatusData[playerCarIndex];

        PlayerMotionData = PacketMotionData.m_carMotionData[playerCarIndex];

        PacketCarDamageData = source.PacketCarDamageData;

        // Damage data has no HasValue check, so a null array means no damage packet was stored;
        // the player's entry is then built from a zero-filled buffer of the struct's marshalled
        // size instead.
        if (PacketCarDamageData.m_carDamageData != null)
        {
            PlayerCarDamageData = PacketCarDamageData.m_carDamageData[playerCarIndex];
        }
        else
        {
            PlayerCarDamageData = GameReaderCommon.PacketUtilities.ConvertToPacket<CarDamageData>(new byte[System.Runtime.InteropServices.Marshal.SizeOf(typeof(CarDamageData))]);
        }

        lock (source.PacketTyreSetsData)
        {
            PacketTyreSetsData = source.PacketTyreSetsData.ToDictionary(i => i.Key, i => i.Value);
        }

        lock (source.EventHistory)
        {
            EventHistory = source.EventHistory.ToList();
        }

        // GetValueOrDefault gives a default struct when this car has no tyre set packet, leaving
        // m_tyreSetData null, and the check below then skips picking the fitted set.
        PlayerTyreSetData = PacketTyreSetsData.GetValueOrDefault(playerCarIndex);

        // Set the current set from the fitted ones
        if (PlayerTyreSetData.m_tyreSetData != null)
        {
            PlayerFittedTyreSetData = PlayerTyreSetData.m_tyreSetData.ItemAtIndexOrDefault(PlayerTyreSetData.m_fittedIdx);
        }

        // Likewise the lap history is a default value when this car has not sent a history packet
        // yet.
        PlayerLapHistoryData =
            PacketSessionHistoryData.GetValueOrDefault(playerCarIndex);

        RaceControlDRSEnabled = source.RaceControlDRSEnabled;
        RedFlagShown = source.RedFlagShown;
        StartLights = source.StartLights;
    }
}
