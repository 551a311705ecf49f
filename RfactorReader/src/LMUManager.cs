/*
 * Reads Le Mans Ultimate data from two views of the "LMU_Data" shared memory and maps it onto the
 * common game-data getters of RF2ManagerBase. IsGameRunning opens both readers and caches the
 * event block and the native layout in fields. GetNewRawData copies those fields into each new
 * LMUWrapV2 sample, and Serialize trims its vehicle arrays to the reported counts. PreParseData
 * then selects the player's telemetry and scoring rows, which most GD_ overrides read through
 * NewData; pause, flag, reset, lap-trigger and suspension-velocity logic compare against OldData.
 * Car ids are picked from three naming schemes using the static sets, and ABS activity is
 * estimated in GuessABS from measured brake pressure against pedal input.
 */
using CrewChiefV4;
using CrewChiefV4.rFactor2_V2;
using CrewChiefV4.rFactor2_V2.rFactor2Data;
using CrewChiefV4.rFactor2_V2.sharedMemoryReaders;
using GameReaderCommon;
using RfactorReader.LMU;
using RfactorReader.RF2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TaltaZa;
using TaltaZa.Extensions;
using GameReaderCommon.Feedback;
using System.Windows.Controls;

namespace RfactorReader
{
    /// <summary>
    /// The attribute pairs the pak file at this path with the LMUInstallManager type.
    /// </summary>
    [GamePakInstallManager(@"_Addons\GamePlugins\RFactor2\installLMU.pak", typeof(LMUInstallManager), null)]
    public class LMUManager: RF2ManagerBase<LMUWrapV2>, IGameSettings
    {
        /// <summary>
        /// Created by LoadGameSettings and null until then. SettingsEditControl and
        /// IsAboveAbsDetection dereference it without a check, so LoadGameSettings must run first;
        /// SaveGameSettings tolerates null.
        /// </summary>
        GameSettingsManager<LMUSettings> Settings;


        /// <summary>
        /// Ids listed here make NewCarId return the class_name_number form even when the class_name
        /// form is also in PreserveOldIDs_V2. Entries are compared against v3_id, so each one ends
        /// with an underscore and the car number.
        /// </summary>
        private static HashSet<string> ForceID_V3 = [
            "GT3_Proton Competition 2025_60",
        ];

        /// <summary>
        /// Membership here makes NewCarId return v2_id, the class string, an underscore and the
        /// cleaned name, without the car number, unless ForceID_V3 claims the numbered form.
        /// Lookups are exact, case-sensitive HashSet matches against that combined string.
        /// </summary>
        private static HashSet<string> PreserveOldIDs_V2 = [
            /* Money grand prix 2024 */
            "Alpine Endurance Team 2024",
            "Hyper_Alpine Custom Team 2024",
            "BMW M Team WRT 2024",
            "Hyper_BMWMH Custom Team 2024",
            "Cadillac Racing 2024",
            "Whelen Cadillac Racing 2024",
            "Hyper_VLMDH Custom Team 2024",
            "Ferrari AF Corse 2024",
            "AF Corse 2024",
            "Hyper_499P Custom Team 2024",
            "Isotta TIPO6 2024",
            "Hyper_Isotta Fraschini Custom Team 2024",
            "Lamborghini Iron Lynx 2024",
            "Hyper_SC63 Custom Team 2024",
            "Peugeot TotalEnergies 2024",
            "Hyper_9x8 Wing Custom Team 2024",
            "Porsche Penske Motorsport 2024",
            "Hertz Team Jota 2024",
            "Proton Competition 2024",
            "Hyper_Porsche 963 Custom Team 2024",
            "Toyota Gazoo Racing 2024",
            "Hyper_Toyota GR010 Custom Team 2024",

            /* Imsa 2023 */
            "Action Express Racing",
            "Cadillac Racing",
            "Hyper_VLMDH Custom Team 2023",
            "Ferrari AF Corse",
            "Hyper_499P Custom Team 2023",
            "Glickenhaus Racing",
            "Hyper_Glickenhaus Custom Team 2023",
            "Peugeot TotalEnergies",
            "Hyper_Peugeot 9x8 Custom Team 2023",
            "Hertz Team Jota",
            "Porsche Penske Motorsport",
            "Proton Competition",
            "Hyper_Porsche 963 Custom Team 2023",
            "Toyota Gazoo Racing",
            "Hyper_Toyota GR010 Custom Team 2023",
            "Floyd Vanwall Racing Team",
            "Hyper_Vanwall Custom Team 2023",

            /* Elms 2024 */
            "LMP2_Proton Competition 2024",
            "Vector Sport 2024",
            "AO by TF 2024",
            "United Autosports 2024",
            "United Autosports USA 2024",
            "Nielsen Racing 2024",
            "Algarve Pro Racing 2024",
            "IDEC Sport 2024",
            "Duqueine Team 2024",
            "DKR Engineering 2024",
            "Inter Europol Competition 2024",
            "Cool Racing 2024",
            "Crowdstrike Racing by APR 2024",
            "Panis Racing 2024",
            "LMP2_AF Corse 2024",

            /* Elms 2023 */
            "LMP2_Oreca 07 Custom Team 2024",
            "AF Corse",
            "Algarve Pro Racing",
            "Alpine Elf Team",
            "Cool Racing",
            "DKR Engineering",
            "Duqueine Team",
            "Graff Racing",
            "IDEC Sport",
            "Inter Europol Competition",
            "JOTA",
            "Nielsen Racing",
            "Panis Racing",
            "Prema Racing",
            "Racing Team Turkey",
            "Team WRT",
            "Tower Motorsports",
            "United Autosports",
            "Vector Sport",
            "LMP2_Oreca 07 Custom Team 2023",

            /* Elms gte 2024 */
            "D'station Racing",
            "GMB Motorsport",
            "TF Sport",
            "ORT by TF",
            "The Heart of Racing",
            "GTE_AMV Custom Team 2023",

            /* Elms gte 2023 */
            "Corvette Racing",
            "GTE_C8RGTE Custom Team 2023",
            "GTE_AF Corse",
            "JMW Motorsport",
            "Kessel Racing",
            "Walkenhorst Motorsport",
            "GTE_488GTE Custom Team 2023",
            "Dempsey-Proton Racing",
            "GR Racing",
            "Iron Dames",
            "Iron Lynx",
            "Project 1 - AO",
            "GTE_Proton Competition",
            "GTE_911GTE Custom Team 2023",

            /* Gt3 2024 */
            "GT3_Heart of Racing Team 2024",
            "GT3_D'Station Racing 2024",
            "GT3_AMR GT3 Custom Team",
            "Team WRT 2024",
            "GT3_BMW GT3 Custom Team",
            "GT3_TF Sport",
            "GT3_Z06GT3R Custom Team",

            /* Gt3 2023  */
            "Vista AF Corse 2024",
            "JMW Motorsport 2024 2024",
            "GR Racing 2024",
            "Spirit Of Race 2024",
            "GT3_296GT3 Custom Team 2024",
            "GT3_Proton Racing 2024",
            "GT3_Mustang Custom Team 2024",
            "GT3_Iron Lynx 2024",
            "GT3_Iron Dames 2024",
            "GT3_Huracan Custom Team 2024",
            "GT3_Akkodis ASP Team 2024",
            "GT3_Lexus Custom Team 2024",
            "GT3_United Autosports 2024",
            "Inception Racing 2024",
            "GT3_McLaren Custom Team 2024",
            "GT3_Manthey Ema 2024",
            "GT3_Manthey PureRxcing 2024",
            "GT3_911GT3R Custom Team 2024",

            /* 2025 */
            "GT3_Racing Spirit of Léman 2025",
            "GT3_Heart of Racing Team 2025",
            "GT3_AMR GT3 Custom Team 2025",
            "GT3_The Bend Team WRT 2025",
            "GT3_Team WRT 2025",
            "GT3_BMW GT3 Custom Team 2025",
            "GT3_AWA Racing 2025",
            "GT3_TF Sport 2025",
            "GT3_Z06GT3R Custom Team 2025",
            "GT3_Vista AF Corse 2025",
            "GT3_Kessel Racing 2025",
            "GT3_Richard Mille AF Corse 2025",
            "GT3_Ziggo Sport Tempesta 2025",
            "GT3_296GT3 Custom Team 2025",
            "GT3_Proton Competition 2025",
            "GT3_Mustang Custom Team 2025",
            "GT3_Akkodis ASP Team 2025",
            "GT3_Lexus Custom Team 2025",
            "GT3_United Autosports 2025",
            "GT3_McLaren Custom Team 2025",
            "GT3_Iron Lynx 2025",
            "GT3_Mercedes AMG Custom Team 2025",
            "GT3_Iron Dames 2025",
            "GT3_Manthey 2025",
            "GT3_Manthey 1st Phorm 2025",
            "GT3_911GT3R Custom Team 2025",

            "Hyper_Alpine Endurance Team 2025",
            "Hyper_Alpine Custom Team 2025",
            "Hyper_Aston Martin THOR Team 2025",
            "Hyper_AM Valkyrie Custom Team 2025",
            "Hyper_BMW M Team WRT 2025",
            "Hyper_Cadillac Hertz Team Jota 2025",
            "Hyper_Cadillac WTR 2025",
            "Hyper_Cadillac Whelen 2025",
            "Hyper_VLMDH Custom Team 2025",
            "Hyper_Ferrari AF Corse 2025",
            "Hyper_AF Corse 2025",
            "Hyper_499P Custom Team 2025",
            "Hyper_Peugeot TotalEnergies 2025",
            "Hyper_9x8 Wing Custom Team 2025",
            "Hyper_Porsche Penske Motorsport 2025",
            "Hyper_Proton Competition 2025",
            "Hyper_Porsche 963 Custom Team 2025",
            "Hyper_Toyota Gazoo Racing 2025",
            "Hyper_Toyota GR010 Custom Team 2025",

            "LMP2_Oreca 07 Custom Team 2025",
            "LMP2_ELMS_DKR Engineering",
            "LMP2_ELMS_Iron Lynx - Proton",
            "LMP2_ELMS_Vector Sport",
            "LMP2_ELMS_IDEC Sport",
            "LMP2_ELMS_Algarve Pro Racing",
            "LMP2_ELMS_United Autosports",
            "LMP2_ELMS_Nielsen Racing",
            "LMP2_ELMS_TDS Racing",
            "LMP2_ELMS_Duqueine Team",
            "LMP2_ELMS_Inter Europol Competition",
            "LMP2_ELMS_CLX - Pure Rxcing",
            "LMP2_ELMS_CLX Motorsport",
            "LMP2_ELMS_VDS Panis Racing",
            "LMP2_ELMS_Proton Competition",
            "LMP2_ELMS_AF Corse",
            "LMP2_ELMS_AO by TF",

            "LMP3_Ligier JS P325 Custom Team 2025",
            "LMP3_Team Virage",
            "LMP3_EuroInternational",
            "LMP3_RLR MSport",
            "LMP3_CLX Motorsport",
            "LMP3_Racing Spirit of Léman",
            "LMP3_Ultimate",
            "LMP3_M Racing",
            "LMP3_Inter Europol Competition",
            "GT3_AF Corse 2025",
            "GT3_Spirit of Race 2025",
            "GT3_JMW Motorsport 2025",
            "GT3_GR Racing 2025",
        ];

        /// <summary>
        /// Checked first in NewCarId against v2_id. A hit returns only the cleaned vehicle name,
        /// with no class and no number, and it wins over both other sets.
        /// </summary>
        private static HashSet<string> PreserveOldIds_V1 = 
        [
            /* Hypercar*/
            "Hyper_Cadillac Racing",
            "Hyper_Ferrari AF Corse",
            "Hyper_Glickenhaus Racing",
            "Hyper_Peugeot TotalEnergies",
            "Hyper_Porsche Penske Motorsport",
            "Hyper_Toyota Gazoo Racing",
            "Hyper_Floyd Vanwall Racing Team",
            /* LMP2 */
            "LMP2_Prema Racing",
            "Hyper_Action Express Racing",
            "Hyper_Hertz Team Jota",
            "Hyper_Proton Competition",
            "LMP2_Vector Sport",
            "LMP2_Tower Motorsports",
            "LMP2_Nielsen Racing",
            "LMP2_United Autosports",
            "LMP2_JOTA",
            "LMP2_Duqueine Team",
            "LMP2_Team WRT",
            "LMP2_Inter Europol Competition",
            "LMP2_Alpine Elf Team",
            "LMP2_Cool Racing",
            "LMP2_Graff Racing",
            "LMP2_DKR Engineering",
            "LMP2_Algarve Pro Racing",
            "LMP2_IDEC Sport",
            "LMP2_Panis Racing",
            "LMP2_AF Corse",
            "LMP2_Racing Team Turkey",
            "GTE_ORT by TF",
            "GTE_GMB Motorsport",
            "GTE_TF Sport",
            "GTE_The Heart of Racing",
            "GTE_D'station Racing",
            "GTE_Corvette Racing",
            "GTE_Kessel Racing",
            "GTE_JMW Motorsport",
            "GTE_Walkenhorst Motorsport",
            "GTE_Project 1 - AO",
            "GTE_Iron Lynx",
            "GTE_Dempsey-Proton Racing",
            "GTE_Iron Dames",
            "GTE_GR Racing",

            /* Money grand prix 2024 */
            "Hyper_Alpine Endurance Team 2024",
            "Hyper_BMW M Team WRT 2024",
            "Hyper_Cadillac Racing 2024",
            "Hyper_Whelen Cadillac Racing 2024",
            "Hyper_Ferrari AF Corse 2024",
            "Hyper_AF Corse 2024",
            "Hyper_Isotta TIPO6 2024",
            "Hyper_Lamborghini Iron Lynx 2024",
            "Hyper_Peugeot TotalEnergies 2024",
            "Hyper_Porsche Penske Motorsport 2024",
            "Hyper_Hertz Team Jota 2024",
            "Hyper_Proton Competition 2024",
            "Hyper_Toyota Gazoo Racing 2024",
            "LMP2_Vector Sport 2024",
            "LMP2_AO by TF 2024",
            "LMP2_United Autosports 2024",
            "LMP2_United Autosports USA 2024",
            "LMP2_Nielsen Racing 2024",
            "LMP2_Algarve Pro Racing 2024",
            "LMP2_IDEC Sport 2024",
            "LMP2_Duqueine Team 2024",
            "LMP2_DKR Engineering 2024",
            "LMP2_Inter Europol Competition 2024",
            "LMP2_Cool Racing 2024",
            "LMP2_Crowdstrike Racing by APR 2024",
            "LMP2_Panis Racing 2024",
            "GT3_Team WRT 2024",
            "GT3_Vista AF Corse 2024",
            "GT3_JMW Motorsport 2024 2024",
            "GT3_GR Racing 2024",
            "GT3_Spirit Of Race 2024",
            "GT3_Inception Racing 2024"
        ];

        /// <summary>
        /// Must run before SettingsEditControl or ABS detection is used, because both read
        /// Settings.Settings. This instance is passed to the settings manager.
        /// </summary>
        public void LoadGameSettings()
        {
            Settings = new GameSettingsManager<LMUSettings>(this);
        }

        /// <summary>
        /// Used by GD_ABSActive on each wheel's ABSForce. The comparison is inclusive. Example:
        /// threshold 0.2 with forces 0.05, 0.25, 0, 0 gives true through the second wheel.
        /// </summary>
        bool IsAboveAbsDetection(double i) => i >= Settings.Settings.ABSDetection;

        /// <summary>
        /// Wall-clock time at which the scoring clock mCurrentET was last seen to change;
        /// IsGamePaused measures from it.
        /// </summary>
        DateTime lastEtChange;

        public void SaveGameSettings()
        {
            // Does nothing when LoadGameSettings has not yet created Settings.
            Settings?.Save();
        }

        /// <summary>
        /// Event block last read by IsGameRunning. GetNewRawData copies it into every sample, so a
        /// sample holds whatever was read most recently.
        /// </summary>
        LMU.SharedMemoryGeneric events;

        /// <summary>
        /// Full native layout last read by IsGameRunning through ReadFast. Its data member becomes
        /// LMUNativeTelemetry in each sample.
        /// </summary>
        SharedMemoryLayout nativeTelemetry;

        public System.Func<LookupTable> CarNameLookup { get; }

        /// <summary>
        /// This reader and the next both target the LMU_Data mapping but read it as different
        /// structs: the generic event struct here, the complete layout next.
        /// </summary>
        public SharedMemoryReader<SharedMemoryGeneric> LMUEventsReader { get; } = null;

        public SharedMemoryReader<SharedMemoryLayout> LMUEventsReaderComplete { get; } = null;

        public LMUEventListener LMUEventListener { get; }

        /// <summary>
        /// Every access builds a new control. It is handed the same LMUSettings instance that
        /// SaveGameSettings later saves, so Settings must already be loaded.
        /// </summary>
        public Control SettingsEditControl => new LMUGameSettingsUI()
        {
            LMUSettings = Settings.Settings,
        };

        /// <summary>
        /// Only creates the two readers. IsGameRunning opens them later through TryOpenDebounced.
        /// </summary>
        public LMUManager():base()
        {
            LMUEventsReader = new SharedMemoryReader<SharedMemoryGeneric>("LMU_Data", false);
            LMUEventsReaderComplete = new SharedMemoryReader<SharedMemoryLayout>("LMU_Data", false);
        }

        /// <summary>
        /// Reports a pause once the session clock mCurrentET has stayed unchanged for more than one
        /// second of wall time. Example: ET frozen at 812.4 from time t returns false until t+1 s
        /// has passed, then true until ET moves again.
        /// </summary>
        protected override bool IsGamePaused()
        {
            // Without a previous sample there is nothing to compare, so the timer restarts and the
            // game counts as not paused.
            if (data.OldData == null)
            {
                lastEtChange = DateTime.UtcNow;
                return false;
            }
            if (NewData.Raw.LMUNativeTelemetry.scoring.scoringInfo.mCurrentET != OldData.Raw.LMUNativeTelemetry.scoring.scoringInfo.mCurrentET)
            {
                lastEtChange = DateTime.UtcNow;
            }
            return (DateTime.UtcNow - lastEtChange).TotalSeconds > 1;
        }

        protected override bool GetNewLapExternalTrigger()
        {
            // An old lap start of zero means no lap start has been recorded yet, so the first
            // change away from zero is not reported. After that, any change of the player's
            // mLapStartET between two samples signals a new lap.
            if (data.GameOldData.Raw.PlayerNativeScoring.mLapStartET != 0)
            {
                return data.GameOldData.Raw.PlayerNativeScoring.mLapStartET != data.GameNewData.Raw.PlayerNativeScoring.mLapStartET;
            }
            return false;
        }

        /// <summary>
        /// Makes lap changes come from GetNewLapExternalTrigger.
        /// </summary>
        protected override NewLapTrigger NewLapTrigger => NewLapTrigger.ExternalTrigger;

        protected override int GD_TCLevel()
        {
            return NewData.Raw.PlayerNativeTelemetry.mTC;
        }
        protected override int GD_ABSLevel()
        {
            return NewData.Raw.PlayerNativeTelemetry.mABS;
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            // The running maxima below are only touched when both samples exist; otherwise they
            // keep their previous values.
            if (data != null && data.NewData != null && data.OldData != null)
            {
                // Keeps the highest wheel grip fraction seen while the game runs above 1 km/h.
                // Stopping or leaving the game resets it to 0, which switches WheelsSlip off until
                // grip is reported again.
                if ((data?.GameRunning ?? false) && (data?.GameNewData?.SpeedKmh ?? 0) > 1 && data?.GameOldData != null)
                {
                    MaxGripFract = Math.Max(MaxGripFract, data?.GameNewData?.Raw?.PlayerNativeTelemetry.mWheel?.Max(i => i.mGripFract) ?? 0);
                }
                else
                {
                    MaxGripFract = 0;
                }

                // Same pattern for suspension: the absolute value of the largest wheel deflection
                // is kept as a running maximum and reset to 0 when stationary.
                if ((data?.GameRunning ?? false) && (data?.NewData?.SpeedKmh ?? 0) > 1 && data?.GameOldData != null)
                {
                    MaxSuspDeflection = Math.Max(MaxSuspDeflection, Math.Abs(data?.GameNewData?.Raw?.PlayerNativeTelemetry.mWheel?.Max(i => i.mSuspensionDeflection) ?? 0));
                }
                else
                {
                    MaxSuspDeflection = 0;
                }
            }

            // Most capabilities are fixed. Only WheelsSlip and SuspensionVelocity depend on the
            // maxima above, so a car reporting zero grip fraction or zero deflection does not
            // advertise them.
            return new FeedbackCapabilities
            {
                Brake = true,
                Gear = true,
                RPM = true,
                Speed = true,
                WheelsRumble = true,
                WheelsOnKerbs = true,
                Yaw = true,
                Pitch = true,
                Roll = true,
                WheelsSlip = MaxGripFract > 0,
                WheelsSpeed = true,
                SuspensionVelocity = MaxSuspDeflection != 0,
                SuspensionVelocityPartial = true,
                WheelsRPS = true,
                Sway = true,
                Surge = true,
                Heave = true,
                GroundSpeed = true,
                LocalVelocity = true,
                TCActive = true,
                ABSActive = true,
                HasTrackLength = true,
                HasTrackProgression = true,
            };
        }

        /// <summary>
        /// Elapsed time minus lap start time, both in seconds from the player's telemetry row.
        /// Example: 1523.7 minus 1440.2 gives 83.5 s.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime()
        {
            return TimeSpan.FromSeconds(NewData.Raw.PlayerNativeTelemetry.mElapsedTime - NewData.Raw.PlayerNativeTelemetry.mLapStartET);
        }

        protected override TimeSpan GD_SessionTimeLeft()
        {
            return TimeSpan.FromSeconds((double)NewData.Raw.LMUNativeTelemetry.scoring.scoringInfo.mSessionTimeRemaining);
        }

        /// <summary>
        /// Player lap distance divided by track lap length. Example: 3200 of 12800 gives 0.25. A
        /// player distance of zero or less returns -1 instead of a fraction.
        /// </summary>
        protected override double GD_TrackPositionPercent()
        {
            if (NewData.Raw.PlayerNativeScoring.mLapDist > 0)
            {
                return NewData.Raw.PlayerNativeScoring.mLapDist / NewData.Raw.LMUNativeTelemetry.scoring.scoringInfo.mLapDist;
            }
            return -1;
        }

        /// <summary>
        /// Local acceleration axes map as follows: x to sway, y to heave, z to surge.
        /// </summary>
        protected override double? GD_AccelerationSway()
        {
            return NewData.Raw.PlayerNativeTelemetry.mLocalAccel.x;
        }
        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.PlayerNativeTelemetry.mLocalAccel.y;
        }
        protected override double? GD_AccelerationSurge()
        {
            return NewData.Raw.PlayerNativeTelemetry.mLocalAccel.z;
        }

        /// <summary>
        /// Keeps the vehicle name up to the first colon and removes a '#' with the digits after it.
        /// Example: "Team Car #22:Extra" becomes "Team Car". GD_Opponents applies the same cleaning
        /// to CarName.
        /// </summary>
        protected override string GD_CarModel()
        {
            string vehName = getNameFromBytes(NewData.Raw.PlayerNativeScoring.mVehicleName).Split(':').First();
            vehName = Regex.Replace(vehName, "#[0-9]*", "").Trim();
            return vehName;

        }
        protected override string GD_CarId()
        {
            return NewCarId();
        }

        /// <summary>
        /// Builds three candidate ids and returns one. v1 is the cleaned name. v2 puts the class
        /// and an underscore in front. v3 also appends an underscore and the car number. The three
        /// static sets decide which form is returned.
        /// </summary>
        private string NewCarId()
        {
            string vehClass = getNameFromBytes(NewData.Raw.PlayerNativeScoring.mVehicleClass);
            string vehName = getNameFromBytes(NewData.Raw.PlayerNativeScoring.mVehicleName).Split(':').First();
            vehName = Regex.Replace(vehName, "#[0-9]*", "").Trim();
            // Takes the first '#digits' match in the part before the colon and strips the '#'.
            // With no '#', Regex.Match returns an unsuccessful match with an empty value, so v3_id
            // then ends in an underscore.
            string vehNumber = Regex.Match(getNameFromBytes(NewData.Raw.PlayerNativeScoring.mVehicleName).Split(':').First(), "#[0-9]*")?.Groups.OfType<Group>()?.First()?.Value?.Trim('#');
            string v1_id = vehName;
            string v2_id = vehClass + "_" + vehName;
            string v3_id = vehClass + "_" + vehName + "_" + vehNumber;

            // The V1 check runs first. Example: class "GT3" and name "Proton Competition 2025 #60"
            // give v2 "GT3_Proton Competition 2025", which is in PreserveOldIDs_V2. But v3
            // "GT3_Proton Competition 2025_60" is in ForceID_V3, so the v3 form is returned.
            if (PreserveOldIds_V1.Contains(v2_id)) {
                return v1_id;
            }
            if (PreserveOldIDs_V2.Contains(v2_id) && !ForceID_V3.Contains(v3_id)) {
                return v2_id;
            }
            return v3_id;
        }

        public override void Exit()
        {
            LMUEventsReader?.Dispose();
        }

        protected override void PreParseData()
        {
            // Selects the player rows before the base pass, so the GD_ overrides read the current
            // frame's car. Telemetry is taken at playerVehicleIdx; scoring is found by matching
            // mID rather than assumed to share that index.
            NewData.Raw.PlayerNativeTelemetry = NewData.Raw.LMUNativeTelemetry.telemetry.telemInfo.ItemAtIndexOrDefault(NewData.Raw.LMUNativeTelemetry.telemetry.playerVehicleIdx);
            NewData.Raw.PlayerNativeScoring = NewData.Raw.LMUNativeTelemetry.scoring.vehScoringInfo.FirstOrDefault(i => i.mID == NewData.Raw.PlayerNativeTelemetry.mID);
            base.PreParseData();
        }

        protected override string GD_TrackName()
        {
            // Track name is decoded as UTF-8 explicitly; the other name fields use
            // getNameFromBytes without an encoding argument.
            return getNameFromBytes(NewData.Raw.LMUNativeTelemetry.scoring.scoringInfo.mTrackName, Encoding.UTF8);
        }
        protected override double GD_Fuel()
        {
            return NewData.Raw.PlayerNativeTelemetry.mFuel;
        }
        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpanFromSeconds((float)NewData.Raw.PlayerNativeScoring.mBestLapTime);
        }
        protected override double GD_Brake()
        {
            // Unfiltered pedal input from 0 to 1, scaled to percent.
            return NewData.Raw.PlayerNativeTelemetry.mUnfilteredBrake * 100;
        }
        protected override double? GD_BrakeBias()
        {
            // mRearBrakeBias is the rear share as a fraction, so the result is the front share in
            // percent. Example: 0.44 rear gives 56.
            return 100 - (NewData.Raw.PlayerNativeTelemetry.mRearBrakeBias * 100);
        }
        protected override double GD_BrakeTemperatureFrontLeft()
        {
            // Brake temperature in Kelvin minus 273. Wheel indices are 0 front left, 1 front
            // right, 2 rear left, 3 rear right, as used throughout this class.
            return NewData.Raw.PlayerNativeTelemetry.mWheel[0].mBrakeTemp - 273;
        }
        protected override double GD_BrakeTemperatureFrontRight()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[1].mBrakeTemp - 273;
        }
        protected override double GD_BrakeTemperatureRearLeft()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[2].mBrakeTemp - 273;
        }
        protected override double GD_BrakeTemperatureRearRight()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[3].mBrakeTemp - 273;
        }
        protected override int GD_CompletedLaps()
        {
            return NewData.Raw.PlayerNativeScoring.mTotalLaps;
        }
        protected override double GD_AirTemperature()
        {
            return NewData.Raw.LMUNativeTelemetry.scoring.scoringInfo.mAmbientTemp;
        }
        protected override int GD_CurrentSectorIndex()
        {
            var sector = NewData.Raw.PlayerNativeScoring.mSector;
            // Sector 0 is reported as 3, so the returned sector runs 1, 2, 3 around the lap.
            if (sector == 0)
            {
                return 3;
            }
            return sector;
        }
        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest()
        {
            return base.GD_DeltaToAllTimeBest();
        }
        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return null;
        }
        [NotAvailable]
        protected override double? GD_DeltaToSessionBest()
        {
            return null;
        }
        /// <summary>
        /// Damage values are not read from this game; these overrides return 0.
        /// </summary>
        [NotAvailable]
        protected override double GD_CarDamage1()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_CarDamage2()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_CarDamage3()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_CarDamage4()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_CarDamage5()
        {
            return 0;
        }
        protected override int GD_Flag_Blue()
        {
            // Returns 1 only when the player's mFlag equals 6, the value this code maps to the
            // blue flag.
            return NewData.Raw.PlayerNativeScoring.mFlag == 6 ? 1 : 0;
        }
        protected override int GD_Flag_Black()
        {
            // mFinishStatus 2 or 3 raises the black flag. These are the same values GD_Opponents
            // maps to DidNotFinish and DidNotQualify.
            if (NewData.Raw.PlayerNativeScoring.mFinishStatus == 3 || NewData.Raw.PlayerNativeScoring.mFinishStatus == 2)
            {
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Time of the last transition into game phase 5. It starts at DateTime's default, so
        /// before any transition the gap is huge and the green flag reads 0.
        /// </summary>
        DateTime lastGreen;
        protected override int GD_Flag_Green()
        {
            if (data.NewData != null && data.OldData != null)
            {
                // Only the edge into phase 5 is recorded, so staying in phase 5 does not extend
                // the flag. Example: a switch at t returns 1 until t+5 s, then 0.
                if (NewData.Raw.LMUNativeTelemetry.scoring.scoringInfo.mGamePhase == 5 && OldData.Raw.LMUNativeTelemetry.scoring.scoringInfo.mGamePhase != 5)
                {
                    lastGreen = DateTime.UtcNow;
                }
            }
            return (DateTime.UtcNow - lastGreen).TotalSeconds < 5 ? 1 : 0;
        }
        protected override int GD_MaxGears()
        {
            return NewData.Raw.PlayerNativeTelemetry.mMaxGears;
        }
        protected override int GD_EngineIgnitionOn()
        {
            // Any positive starter value counts as ignition on.
            return NewData.Raw.PlayerNativeTelemetry.mIgnitionStarter > 0 ? 1 : 0;
        }
        [Computed]
        protected override int GD_EngineStarted()
        {
            return base.GD_EngineStarted();
        }
        [NotAvailable]
        protected override int GD_Flag_Checkered()
        {
            return 0;
        }
        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }
        [NotAvailable]
        protected override int GD_Flag_White()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_Handbrake()
        {
            return 0;
        }
        protected override bool GD_IsLapValid()
        {
            return base.GD_IsLapValid();
        }

        public override bool IsSpectating()
        {
            return base.IsSpectating();
        }
        [NotAvailable]
        protected override double GD_TyreDirtFrontLeft()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_TyreDirtFrontRight()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_TyreDirtRearLeft()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_TyreDirtRearRight()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }
        protected override double GD_TrackLength()
        {
            // The same lap length is the denominator in GD_TrackPositionPercent and in the
            // opponents' track fraction.
            return NewData.Raw.LMUNativeTelemetry.scoring.scoringInfo.mLapDist;
        }
        protected override bool IsGameInMenus()
        {
            return base.IsGameInMenus();
        }
        [NotAvailable]
        public override bool? GD_PushToPassActive()
        {
            return null;
        }
        [NotAvailable]
        protected override double GD_OilPressure()
        {
            return 0;
        }
        protected override string GD_SessionTypeName()
        {
            // Groups of numeric session codes share a name. Codes outside 0 to 13 return an empty
            // string instead of throwing.
            switch (NewData.Raw.LMUNativeTelemetry.scoring.scoringInfo.mSession)
            {
                case 0:
                    return "Test day";
                case 1:
                case 2:
                case 3:
                case 4:
                    return "Practice";
                case 5:
                case 6:
                case 7:
                case 8:
                    return "Qualify";
                case 9:
                    return "Warmup";
                case 10:
                case 11:
                case 12:
                case 13:
                    return "Race";
                default:
                    return "";
            }
        }
        [NotAvailable]
        protected override double? GD_EstimatedFuelRemaingLaps()
        {
            return null;
        }
        protected override int GD_Flag_Yellow()
        {
            // Reports yellow when any entry of the session's sector flag array equals 1, whatever
            // sector the player is in.
            return NewData.Raw.LMUNativeTelemetry.scoring.scoringInfo.mSectorFlag.Any(i => i == 1) ? 1 : 0;
        }
        protected override bool HasSessionReset()
        {
            // A session clock that goes backwards between two samples marks a restart. Without an
            // old sample, no reset is reported.
            if (data.OldData != null)
            {
                if (OldData.Raw.LMUNativeTelemetry.scoring.scoringInfo.mCurrentET > NewData.Raw.LMUNativeTelemetry.scoring.scoringInfo.mCurrentET)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Builds one Opponent per scoring row among the first activeVehicles entries, sorted by
        /// place. Each row is joined to its telemetry row by mID.
        /// </summary>
        protected override List<Opponent> GD_Opponents()
        {
            double lasttimebehindleader = 0;
            int idx = 0;
            // The player id is -1 when telemetry reports no player vehicle. Otherwise it is the
            // mID of the row at playerVehicleIdx, which is compared with each scoring mID for
            // IsPlayer.
            int playerid = NewData.Raw.LMUNativeTelemetry.telemetry.playerHasVehicle ? NewData.Raw.LMUNativeTelemetry.telemetry.telemInfo.ItemAtIndexOrDefault(NewData.Raw.LMUNativeTelemetry.telemetry.playerVehicleIdx).mID : -1;
            var opps = NewData.Raw.LMUNativeTelemetry
                .scoring.vehScoringInfo.Take(NewData.Raw.LMUNativeTelemetry.telemetry.activeVehicles)
                    .OrderBy(i => i.mPlace)
                    .Select(oppScoring =>
            {

                // The telemetry row is found by mID with a linear search for every opponent, not
                // by index.
                var oppInfo = NewData.Raw.LMUNativeTelemetry.telemetry.telemInfo.FirstOrDefault(j => oppScoring.mID == j.mID);
                string vehName = getNameFromBytes(oppScoring.mVehicleName);
                var oppPos = oppInfo.mPos;
                // z is negated as in GD_CarCoordinates, so both use one axis convention.
                // GaptoLeader is null for a lapped car whose time gap reads 0. CurrentLap is
                // completed laps plus one. CurrentLapHighPrecision adds the lap fraction: 12 laps
                // and 0.5 of a lap give 12.5. Sector and lap seconds are multiplied by 1000 for
                // SectorTimes. Speed is the local velocity magnitude times 3.6.
                Opponent opp = new Opponent
                {
                    Coordinates = [oppPos.x, oppPos.y, -oppPos.z],
                    Name = getNameFromBytes(oppScoring.mDriverName),
                    TeamName = getNameFromBytes(oppScoring.mPitGroup),
                    CarName = Regex.Replace(vehName.Split(':').First(), "#[0-9]*", "").Trim(),
                    CarModelExtraInfo = getNameFromBytes(oppInfo.mVehicleModel),
                    CarClass = getNameFromBytes(oppScoring.mVehicleClass),
                    Position = oppScoring.mPlace,
                    IsPlayer = oppScoring.mID == playerid,
                    BestLapTime = TimeSpanFromSeconds((float)oppScoring.mBestLapTime),
                    CarNumber = GetCarNumber(vehName),
                    CurrentLap = oppScoring.mTotalLaps + 1,
                    LastLapTime = TimeSpanFromSeconds(Math.Max(0, (float)oppScoring.mLastLapTime)),
                    TrackPositionPercent = oppScoring.mLapDist / NewData.Raw.LMUNativeTelemetry.scoring.scoringInfo.mLapDist,
                    CurrentLapHighPrecision = oppScoring.mTotalLaps + (oppScoring.mLapDist / NewData.Raw.LMUNativeTelemetry.scoring.scoringInfo.mLapDist),
                    GaptoLeader = oppScoring.mLapsBehindLeader > 0 && oppScoring.mTimeBehindLeader == 0 ? (double?)null : (oppScoring.mTimeBehindLeader),
                    LapsToLeader = oppScoring.mLapsBehindLeader,
                    PitRequested = oppScoring.mPitState == 1,
                    DidNotFinish = oppScoring.mFinishStatus == 2,
                    DidNotQualify = oppScoring.mFinishStatus == 3,
                    BestLapSectorTimes = SectorTimes.FromTimes(oppScoring.mBestSector1 * 1000, oppScoring.mBestSector2 * 1000, (oppScoring.mBestLapTime * 1000)),
                    LastLapSectorTimes = SectorTimes.FromTimes(oppScoring.mLastSector1 * 1000, oppScoring.mLastSector2 * 1000, (oppScoring.mLastLapTime * 1000)),
                    CurrentLapSectorTimes = SectorTimes.FromTimes(oppScoring.mCurSector1 * 1000, oppScoring.mCurSector2 * 1000),
                    CurrentLapTime = TimeSpan.FromMilliseconds(Math.Max(0, NewData.Raw.LMUNativeTelemetry.scoring.scoringInfo.mCurrentET - oppInfo.mLapStartET) * 1000),
                    IsCarInGarage = oppScoring.mInGarageStall,
                    Speed = Math.Sqrt(oppInfo.mLocalVel.x * oppInfo.mLocalVel.x + oppInfo.mLocalVel.y * oppInfo.mLocalVel.y + oppInfo.mLocalVel.z * oppInfo.mLocalVel.z) * 3.6,
                };
                // Pit lane comes from the high bit of the telemetry mCurrentSector, or from being
                // in the garage stall.
                opp.IsCarInPitLane = opp.IsCarInGarage == true || (oppInfo.mCurrentSector & 0x80000000) > 0;
                // In pit needs the garage flag, or pit lane plus mPitState 3 plus a speed under 5
                // km/h. Example: 1.2 m/s becomes 4.32 km/h and passes.
                opp.IsCarInPit = opp.IsCarInGarage == true || (opp.IsCarInPitLane && oppScoring.mPitState == 3 && opp.Speed < 5);

                lasttimebehindleader = oppScoring.mTimeBehindLeader;
                // Compound names pass through GetCompound. The game codes join index and name with
                // a dash: index 1 and name "Medium" give "1-Medium".
                opp.FrontTyreCompound = GetCompound(getNameFromBytes(oppInfo.mFrontTireCompoundName));
                opp.RearTyreCompound = GetCompound(getNameFromBytes(oppInfo.mRearTireCompoundName));
                opp.FrontTyreCompoundGameCode = oppInfo.mFrontTireCompoundIndex + "-" + getNameFromBytes(oppInfo.mFrontTireCompoundName);
                opp.RearTyreCompoundGameCode = oppInfo.mRearTireCompoundIndex + "-" + getNameFromBytes(oppInfo.mRearTireCompoundName);
                // Keeps both raw rows on the opponent for consumers that need fields not mapped
                // here.
                opp.ExtraData = [oppScoring, oppInfo];
                // GameSpecificData is cast to a string-keyed dictionary. The keys written below
                // must match GetOpponentsGameSpecificDataKeys, which lists the same thirteen
                // names.
                var opponentData = (Dictionary<string, object>)opp.GameSpecificData;
                opponentData["mAttackMode"] = oppScoring.mAttackMode;
                opponentData["mFuelFraction"] = oppScoring.mFuelFraction;
                opponentData["mVehicleModel"] = getNameFromBytes(oppInfo.mVehicleModel);
                // Class and championship are each stored twice, as an Int32 and as the ToString
                // text of the same value.
                opponentData["mVehicleClassId"] = (Int32)oppInfo.mVehicleClass;
                opponentData["mVehicleClassName"] = (oppInfo.mVehicleClass.ToString());
                opponentData["mVehicleChampionshipId"] = (Int32)oppInfo.mVehicleChampionship;
                opponentData["mVehicleChampionshipName"] = (oppInfo.mVehicleChampionship.ToString());
                opponentData["mBatteryChargeFraction"] = oppInfo.mBatteryChargeFraction;
                opponentData["mElectricBoostMotorTorque"] = oppInfo.mElectricBoostMotorTorque;
                opponentData["mElectricBoostMotorRPM"] = oppInfo.mElectricBoostMotorRPM;
                opponentData["mElectricBoostMotorTemperature"] = oppInfo.mElectricBoostMotorTemperature;
                opponentData["mElectricBoostWaterTemperature"] = oppInfo.mElectricBoostWaterTemperature;
                opponentData["mElectricBoostMotorState"] = (int)oppInfo.mElectricBoostMotorState;

                idx++;
                return opp;


            }).ToList();
            var opplen = opps.Count;
            return opps;
        }

        /// <summary>
        /// Advertises the per-opponent keys that GD_Opponents fills. Adding a key there needs a
        /// matching entry here.
        /// </summary>
        public override List<string> GetOpponentsGameSpecificDataKeys()
        {
            return [
                "mAttackMode",
                "mFuelFraction",
                "mVehicleModel",
                "mVehicleClassId",
                "mVehicleClassName",
                "mVehicleChampionshipId",
                "mVehicleChampionshipName",
                "mBatteryChargeFraction",
                "mElectricBoostMotorTorque",
                "mElectricBoostMotorRPM",
                "mElectricBoostMotorTemperature",
                "mElectricBoostWaterTemperature",
                "mElectricBoostMotorState"
                ];
        }

        [NotAvailable]
        protected override double GD_ERSMax()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_ERSStored()
        {
            return 0;
        }

        protected override bool GD_MapAllowed()
        {
            return base.GD_MapAllowed();
        }

        public override bool IsGameInRace()
        {
            return base.IsGameInRace();
        }

        protected override double GD_Clutch()
        {
            // Unfiltered clutch from 0 to 1, scaled to percent.
            return NewData.Raw.PlayerNativeTelemetry.mUnfilteredClutch * 100;
        }
        protected override double GD_OilTemperature()
        {
            return NewData.Raw.PlayerNativeTelemetry.mEngineOilTemp;
        }
        protected override double GD_WaterTemperature()
        {
            return NewData.Raw.PlayerNativeTelemetry.mEngineWaterTemp;
        }
        protected override double GD_EngineTorque()
        {
            return NewData.Raw.PlayerNativeTelemetry.mEngineTorque;
        }
        protected override double GD_Throttle()
        {
            return NewData.Raw.PlayerNativeTelemetry.mUnfilteredThrottle * 100;
        }
        protected override string GD_Gear()
        {
            return GetGear(NewData.Raw.PlayerNativeTelemetry.mGear);
        }
        protected override int GD_IsInPit()
        {
            // This method and GD_IsInPitLane both read the scoring mInPits flag.
            return NewData.Raw.PlayerNativeScoring.mInPits ? 1 : 0;
        }
        protected override int GD_IsInPitLane()
        {
            return NewData.Raw.PlayerNativeScoring.mInPits ? 1 : 0;
        }
        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromSeconds((float)NewData.Raw.PlayerNativeScoring.mLastLapTime);
        }
        protected override double GD_MaxFuel()
        {
            return NewData.Raw.PlayerNativeTelemetry.mFuelCapacity;
        }
        protected override double GD_MaxRpm()
        {
            return NewData.Raw.PlayerNativeTelemetry.mEngineMaxRPM;
        }
        protected override int GD_PitLimiterOn()
        {
            return NewData.Raw.PlayerNativeTelemetry.mSpeedLimiter > 0 ? 1 : 0;
        }
        protected override int GD_Position()
        {
            return NewData.Raw.PlayerNativeScoring.mPlace;
        }
        protected override double GD_RoadTemperature()
        {
            return NewData.Raw.LMUNativeTelemetry.scoring.scoringInfo.mTrackTemp;
        }
        protected override double GD_Rpms()
        {
            return NewData.Raw.PlayerNativeTelemetry.mEngineRPM;
        }
        protected override int GD_TotalLaps()
        {
            // mMaxLaps of zero or less, or of 1000 and above, returns 0. Example: 24 returns 24,
            // and 5000 returns 0.
            if (NewData.Raw.LMUNativeTelemetry.scoring.scoringInfo.mMaxLaps <= 0 ||
                 NewData.Raw.LMUNativeTelemetry.scoring.scoringInfo.mMaxLaps >= 1000)
            {
                return 0;
            }
            return NewData.Raw.LMUNativeTelemetry.scoring.scoringInfo.mMaxLaps;
        }
        protected override double GD_Turbo()
        {
            // Boost pressure divided by 100000, which turns pascals into bar. Example: 150000
            // gives 1.5.
            return NewData.Raw.PlayerNativeTelemetry.mTurboBoostPressure / 100000;
        }
        protected override double GD_TyreTemperatureFrontLeft()
        {
            // Average of the three tread temperatures, converted from Kelvin to Celsius. Example:
            // 353.15, 358.15 and 363.15 average 358.15, giving 85.
            return NewData.Raw.PlayerNativeTelemetry.mWheel[0].mTemperature.Average() - 273.15f;
        }
        protected override double GD_TyreTemperatureFrontRight()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[1].mTemperature.Average() - 273.15f;
        }
        protected override double GD_TyreTemperatureRearLeft()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[2].mTemperature.Average() - 273.15f;
        }
        protected override double GD_TyreTemperatureRearRight()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[3].mTemperature.Average() - 273.15f;
        }

        /// <summary>
        /// Left wheels read index 2 as inner and 0 as outer. Right wheels use the opposite, 0 inner
        /// and 2 outer. Index 1 is middle on all four.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[0].mTemperature[2] - 273.15f;
        }
        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[0].mTemperature[1] - 273.15f;
        }
        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[0].mTemperature[0] - 273.15f;
        }
        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[1].mTemperature[0] - 273.15f;
        }
        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[1].mTemperature[1] - 273.15f;
        }
        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[1].mTemperature[2] - 273.15f;
        }
        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[2].mTemperature[2] - 273.15f;
        }
        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[2].mTemperature[1] - 273.15f;
        }
        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[2].mTemperature[0] - 273.15f;
        }
        protected override double GD_TyreTemperatureRearRightInner()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[3].mTemperature[0] - 273.15f;
        }
        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[3].mTemperature[1] - 273.15f;
        }
        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[3].mTemperature[2] - 273.15f;
        }

        protected override double GD_TyrePressureFrontLeft()
        {
            // 0.000145038 psi per pascal times 1000 converts kilopascals to psi. Example: 170 kPa
            // gives about 24.66 psi.
            return NewData.Raw.PlayerNativeTelemetry.mWheel[0].mPressure * 0.000145038 * 1000;
        }
        protected override double GD_TyrePressureFrontRight()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[1].mPressure * 0.000145038 * 1000;
        }
        protected override double GD_TyrePressureRearLeft()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[2].mPressure * 0.000145038 * 1000;
        }
        protected override double GD_TyrePressureRearRight()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[3].mPressure * 0.000145038 * 1000;
        }
        protected override double GD_TyreWearFrontLeft()
        {
            // Wear fraction scaled to percent.
            return NewData.Raw.PlayerNativeTelemetry.mWheel[0].mWear * 100;
        }
        protected override double GD_TyreWearFrontRight()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[1].mWear * 100;
        }
        protected override double GD_TyreWearRearLeft()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[2].mWear * 100;
        }
        protected override double GD_TyreWearRearRight()
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[3].mWear * 100;
        }
        protected override TimeSpan? GD_Sector1Time()
        {
            return base.GD_Sector1Time();
        }
        protected override TimeSpan? GD_Sector2Time()
        {
            return base.GD_Sector2Time();
        }

        protected override double[] GD_CarCoordinates()
        {
            var pos = NewData.Raw.PlayerNativeTelemetry.mPos;
            // z is negated to match the opponent coordinates built in GD_Opponents.
            return [pos.x, pos.y, -pos.z];
        }

        /// <summary>
        /// Shortens each vehicle array to its reported count, so later reads see only the listed
        /// entries. Example: mNumVehicles 18 on a longer array keeps the first 18. Take also
        /// accepts counts larger than the array.
        /// </summary>
        protected override LMUWrapV2 Serialize(ref LMUWrapV2 value)
        {
            if (value.Scoring.mVehicles != null)
            {
                value.Scoring.mVehicles = value.Scoring.mVehicles.Take(value.Scoring.mScoringInfo.mNumVehicles).ToArray();
            }
            if (value.telemetry.mVehicles != null)
            {
                value.telemetry.mVehicles = value.telemetry.mVehicles.Take(value.telemetry.mNumVehicles).ToArray();
            }

            // Both native arrays are cut to the single activeVehicles count, which GD_Opponents
            // also uses for its Take.
            byte activeVehicles = value.LMUNativeTelemetry.telemetry.activeVehicles;
            if (value.LMUNativeTelemetry.telemetry.telemInfo != null)
            {
                value.LMUNativeTelemetry.telemetry.telemInfo = value.LMUNativeTelemetry.telemetry.telemInfo.Take(activeVehicles).ToArray();
            }
            if (value.LMUNativeTelemetry.scoring.vehScoringInfo != null)
            {
                value.LMUNativeTelemetry.scoring.vehScoringInfo = value.LMUNativeTelemetry.scoring.vehScoringInfo.Take(activeVehicles).ToArray();
            }

            return value;
        }
        /// <summary>
        /// For each wheel, compares measured brake pressure with pedal input times that axle's bias
        /// share. It stores the expected pressure, the delta and a relative force, which
        /// GD_ABSActive tests against ABSDetection. Example: rear bias 0.45, pedal 0.8 and front
        /// pressure 0.30 give expected 0.44, delta -0.14 and force about 0.32.
        /// </summary>
        protected override void GuessABS()
        {
            if (data.OldData != null)
            {
                for (int i = 0; i < 4; i++)
                {
                    double bias = GetBias();
                    if (i < 2) // overwrite front and rear if its per wheel balance we use
                        bias = 1 - bias;
                    // For LMU we can just guess instead of asking simhub to do for us.
                    // because we can just estimate abs guess based on brake depression vs brake pressure
                    double pressure = GetBrakePressure(i);
                    double expectedPressure = GetMUnfilteredBrake() * bias;
                    // With no pedal input the expected pressure is zero, so that wheel is not
                    // written this frame. This also keeps the force calculation from dividing by
                    // zero.
                    if (expectedPressure > 0)
                    {
                        NewData.Raw.physicsGuessing.ExpectedBrakePressureWithoutABS[i] = expectedPressure;
                        NewData.Raw.physicsGuessing.BrakePressureVsExpectedDelta[i] = pressure - expectedPressure;
                        var force = Math.Max(0, Math.Abs(pressure - expectedPressure) / expectedPressure);
                        // The old force is weighted by 0 and the new one by 1, so the stored value
                        // is this frame's force alone.
                        NewData.Raw.physicsGuessing.ABSForce[i] = (OldData.Raw.physicsGuessing.ABSForce[i] * 0) + (force * 1);
                    }
                }
            }
        }

        protected override double GetMFilteredBrake()
        {
            return NewData.Raw.PlayerNativeTelemetry.mFilteredBrake;
        }
        /// <summary>
        /// GuessABS calls this for each wheel and turns it into the front share for wheels 0 and 1.
        /// It is virtual so a subclass can supply another bias source.
        /// </summary>
        protected virtual double GetBias()
        {
            return NewData.Raw.PlayerNativeTelemetry.mRearBrakeBias;

        }

        protected override double GetMUnfilteredBrake()
        {
            return NewData.Raw.PlayerNativeTelemetry.mUnfilteredBrake;
        }

        protected override double GetBrakePressure(int i)
        {
            return NewData.Raw.PlayerNativeTelemetry.mWheel[i].mBrakePressure;
        }

        protected override double GD_SpeedKmh()
        {
            return getVehicleSpeed() * 3.6;
        }

        /// <summary>
        /// Magnitude of the local velocity vector in m/s. Example: (3, 0, -40) gives about 40.11
        /// m/s, which GD_SpeedKmh turns into about 144.4 km/h.
        /// </summary>
        private double getVehicleSpeed()
        {
            return Math.Sqrt(
                NewData.Raw.PlayerNativeTelemetry.mLocalVel.x * NewData.Raw.PlayerNativeTelemetry.mLocalVel.x +
                NewData.Raw.PlayerNativeTelemetry.mLocalVel.y * NewData.Raw.PlayerNativeTelemetry.mLocalVel.y +
                NewData.Raw.PlayerNativeTelemetry.mLocalVel.z * NewData.Raw.PlayerNativeTelemetry.mLocalVel.z);
        }
        protected override double? GD_GroundSpeedKmH()
        {
            var vs = NewData.Raw.PlayerNativeTelemetry.mLocalVel;
            return FeedbackData.ToSpeed(vs.x, vs.y, vs.z) * 3.6;
        }
        /// <summary>
        /// Pitch in degrees from the orientation rows. It is atan2 of the negated z of row 1 over
        /// the length of the negated z of rows 0 and 2, and 57.296 converts radians to degrees.
        /// Example: -0.1 over 0.995 gives about 5.74 degrees.
        /// </summary>
        protected override double GD_OrientationPitch()
        {
            var ori = data.GameNewData.Raw.PlayerNativeTelemetry.mOri;
            return ((float)Math.Atan2(-ori[1].z, (Math.Sqrt(-ori[0].z * -ori[0].z + -ori[2].z * -ori[2].z))) * 57.296f);
        }
        protected override double GD_OrientationRoll()
        {
            var ori = data.GameNewData.Raw.PlayerNativeTelemetry.mOri;
            return ((float)Math.Atan2(ori[1].x, (Math.Sqrt(ori[0].x * ori[0].x + ori[2].x * ori[2].x))) * 57.296f);
        }
        /// <summary>
        /// Yaw from the z components of rows 0 and 2, in degrees between -180 and 180.
        /// </summary>
        protected override double GD_OrientationYaw()
        {
            var ori = data.GameNewData.Raw.PlayerNativeTelemetry.mOri;
            return ((float)Math.Atan2(ori[0].z, ori[2].z) * 57.296f);
        }
        protected override double? GD_PitLimiterSpeed()
        {
            return base.GD_PitLimiterSpeed();
        }

        protected override FeedbackData GD_FeedbackData()
        {
            FeedbackData value = new FeedbackData();
            value.DefaultMaxSpeed = 150;
            // Wheel values need a previous sample for the deflection difference. Without one they
            // keep the values from the FeedbackData constructor.
            if (data.GameRunning && data.OldData != null)
            {
                for (int i = 0; i < 4; i++)
                {
                    // Slip is one minus grip fraction. Example: grip 0.85 gives slip 0.15.
                    value.WheelSlip[i] = 1 - NewData.Raw.PlayerNativeTelemetry.mWheel[i].mGripFract;
                    // Rotation in rad/s divided by 2π gives revolutions per second, with the sign
                    // flipped. Example: -62.83 rad/s gives 10.
                    value.WheelRPS[i] = -NewData.Raw.PlayerNativeTelemetry.mWheel[i].mRotation / 6.28319;
                    // Radius is divided by 100 before CalculateSpeed, and the result is scaled by
                    // 3.6 to km/h.
                    value.WheelSpeed[i] = CalculateSpeed(value.WheelRPS[i], NewData.Raw.PlayerNativeTelemetry.mWheel[i].mStaticUndeflectedRadius / 100) * 3.6;
                    value.WheelRumble[i] = ((double)NewData.Raw.PlayerNativeTelemetry.mWheel[i].mSurfaceType).Between(2, 5) ? 1 : 0;
                    // Change in deflection divided by the packet time gap. Equal packet times give
                    // 0 instead of a division by zero. Example: 0.002 change in 0.01 s gives 0.2.
                    // The next line computes the same value for the Ms field.
                    value.SuspensionVelocity[i] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : (NewData.Raw.PlayerNativeTelemetry.mWheel[i].mSuspensionDeflection - OldData.Raw.PlayerNativeTelemetry.mWheel[i].mSuspensionDeflection) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    value.SuspensionVelocityMs[i] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : (NewData.Raw.PlayerNativeTelemetry.mWheel[i].mSuspensionDeflection - OldData.Raw.PlayerNativeTelemetry.mWheel[i].mSuspensionDeflection) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    // Grass or gravel and kerb flags are derived from the same surface type as the
                    // rumble value; type 5 alone marks a kerb.
                    value.WheelInGrassOrGravel[i] = ((int)NewData.Raw.PlayerNativeTelemetry.mWheel[i].mSurfaceType).In(2, 4);
                    value.WheelsOnKerbs[i] = NewData.Raw.PlayerNativeTelemetry.mWheel[i].mSurfaceType == 5;
                }
                // Axes are reordered and signed as (-z, -x, y) for LocalVelocity.
                value.LocalVelocity = new LocalVelocity(-NewData.Raw.PlayerNativeTelemetry.mLocalVel.z, -NewData.Raw.PlayerNativeTelemetry.mLocalVel.x, NewData.Raw.PlayerNativeTelemetry.mLocalVel.y);
            }
            // The limiter flag is set even when the wheel block above is skipped.
            value.SpeedLimiterActive = NewData.Raw.PlayerNativeTelemetry.mSpeedLimiterActive;
            return value;
        }

        [Computed]
        protected override int GD_TCActive()
        {
            // The raw throttle minus the filtered throttle is the evidence passed to CancelTC.
            // Example: 0.9 raw and 0.6 filtered gives 0.3, which is within 0.1 to 0.5. When
            // CancelTC returns false, 0 is returned without consulting mTCActive.
            if (!CancelTC((-NewData.Raw.PlayerNativeTelemetry.mFilteredThrottle +
                    NewData.Raw.PlayerNativeTelemetry.mUnfilteredThrottle)
                .Between(0.1, 0.5)))
            {
                return 0;
            }

            return NewData.Raw.PlayerNativeTelemetry.mTCActive ? 1 : 0;
        }
        protected override int GD_ABSActive()
        {
            // Evidence for CancelABS needs speed above 5 km/h, brake above 2 percent and at least
            // one GuessABS force at or over the configured threshold. When CancelABS returns
            // false, mABSActive is not consulted.
            if (!CancelABS(this.GD_SpeedKmh() > 5 && this.GD_Brake() > 2 && NewData.Raw.physicsGuessing.ABSForce.Any(IsAboveAbsDetection)))
            {
                return 0;
            }
            return NewData.Raw.PlayerNativeTelemetry.mABSActive ? 1 : 0;
        }

        protected override int? GD_EngineMap()
        {
            return NewData.Raw.PlayerNativeTelemetry.mMotorMap;
        }

        public override LMUWrapV2 GetDataSample()
        {
            // Arrays are sized so the sample has a filled shape: three orientation rows, three
            // per-wheel temperature slots, four wheels, three sector flags and sixteen events.
            var t = new rF2VehicleTelemetry { mOri = new rF2Vec3[3], mDentSeverity = new byte[8], mPhysicsToGraphicsOffset = new float[3], mWheels = new rF2Wheel[] { new rF2Wheel { mTemperature = new double[3], mTireInnerLayerTemperature = new double[3] }, new rF2Wheel { mTemperature = new double[3], mTireInnerLayerTemperature = new double[3] }, new rF2Wheel { mTemperature = new double[3], mTireInnerLayerTemperature = new double[3] }, new rF2Wheel { mTemperature = new double[3], mTireInnerLayerTemperature = new double[3] } } };
            return new LMUWrapV2 { extended = default, Data = new rF2ScoringInfo { mSectorFlag = new sbyte[3] }, telemetry = default, CurrentPlayer = new rF2VehicleScoring(), CurrentPlayerTelemetry = t, forceFeedback = default, Events = new LMU.SharedMemoryGeneric { events = new SharedMemoryEvent[16] } };
        }
        protected override bool IsGameRunning()
        {
            // The order matters: events are read first, then the complete layout, then the base
            // check, then the process list, then the first event. Any missing step returns false,
            // and the fields read here are what GetNewRawData copies.
            if (LMUEventsReader.TryOpenDebounced())
            {
                events = LMUEventsReader.Read();
                if (LMUEventsReaderComplete.TryOpenDebounced())
                {
                    nativeTelemetry = LMUEventsReaderComplete.ReadFast();
                }
                else
                {
                    return false;
                }
                if (base.IsGameRunning())
                {
                    // Also requires a running process with this name, so stale shared memory alone
                    // does not count as a running game.
                    var processes = TaltaZa.FastProcessHelper.GetProcesses(new HashSet<string>(["Le mans ultimate"]));
                    if (!processes.Any())
                    {
                        return false;
                    }

                    // The game counts as running only when the first event slot is not shutdown,
                    // exit or unload.
                    if (events.events[0] != SharedMemoryEvent.SME_SHUTDOWN &&
                        events.events[0] != SharedMemoryEvent.SME_EXIT &&
                        events.events[0] != SharedMemoryEvent.SME_UNLOAD)
                    {
                        return true;
                    }

                }
            }

            return false;
        }

        protected override LMUWrapV2 GetNewRawData()
        {
            // Adds the event block and native layout cached by IsGameRunning to the base sample.
            // This relies on IsGameRunning having succeeded since the last sample.
            var value = base.GetNewRawData();
            value.Events = events;
            value.LMUNativeTelemetry = nativeTelemetry.data;
            return value;
        }

        [NotAvailable]
        protected override int GD_DRSAvailable()
        {
            return 0;
        }
        [NotAvailable]
        protected override int GD_DRSEnabled()
        {
            return 0;
        }
    }
}
