/*
 * Builds a flat set of LED-facing properties from a telemetry frame, plus a test subclass that
 * works out several of them from editable inputs. LedsGameData.Update copies values from
 * GameData.NewData, turns numeric flags into booleans with a "> 0" test, and reads two lap deltas
 * by name from the PluginManager. CarStartedTime records the frame time at which rpm rises from
 * zero. TestLedsGameData overrides only the getters of some properties, so the base Update still
 * writes through the base setters while reads return the test values.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers;
using SimHub.Plugins.MatrixFonts;
using System;
using System.Runtime.Serialization;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon
{
    /// <summary>
    /// Every property is virtual so the test subclass can replace a getter while keeping the base
    /// setter.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class LedsGameData
    {
        public virtual bool GameRunning { get; set; }

        public virtual double Brake { get; set; }
          
        public virtual string GameName { get; set; }

        public virtual double FuelPercent { get; set; }
          
        public virtual double Fuel { get; set; }

        public virtual double RPMPercent { get; set; }
          
        public virtual bool RPMRedlineReached { get; set; }

        public virtual double RPMToRedlinePercent { get; set; }
          
        public virtual double Rpms { get; set; }

        public virtual double SpeedKmh { get; set; }
          
        public virtual double SpeedMph { get; set; }

        public virtual double Turbo { get; set; }
          
        public virtual double TurboPercent { get; set; }

        public virtual string Gear { get; set; }
          
        public virtual string MaxGear { get; set; }

        public virtual bool IsInPitLane { get; set; }
          
        public virtual bool PitLimiterOn { get; set; }

        public virtual bool AbsEnabled { get; set; }
          
        public virtual bool AbsActive { get; set; }

        public virtual bool DRSEnabled { get; set; }
          
        public virtual bool DRSAvailable { get; set; }

        public virtual bool TCEnabled { get; set; }
          
        public virtual bool TCActive { get; set; }

        public virtual bool LowFuelAlert { get; set; }
          
        public virtual bool SpotterCarLeft { get; set; }

        public virtual bool SpotterCarRight { get; set; }
          
        public virtual bool TurnIndicatorLeft { get; set; }

        public virtual bool TurnIndicatorRight { get; set; }
          
        public virtual bool BlackFlag { get; set; }

        public virtual bool YellowFlag { get; set; }
          
        public virtual bool WhiteFlag { get; set; }

        public virtual bool BlueFlag { get; set; }
          
        public virtual bool GreenFlag { get; set; }

        public virtual string CarModel { get; set; }
          
        public virtual string CarId { get; set; }

        public virtual DateTime CarStartedTime { get; set; }
          
        public virtual double SessionBestDelta { get; set; }
          
        public virtual double AllTimeBestDelta { get; set; }

        public LedsGameData()
        {
            
        }

        /// <summary>
        /// GameRunning and GameName are copied on every call; everything else is copied only when
        /// NewData is non-null, and otherwise keeps the previous frame's value, except
        /// CarStartedTime, which is reset.
        /// </summary>
        public void Update(GameData data, PluginManager manager)
        {
            GameRunning = data.GameRunning;
            GameName = data.GameName;
            if (data.NewData != null)
            {
                IsInPitLane = data.NewData.IsInPitLane > 0;
                PitLimiterOn = data.NewData.PitLimiterOn > 0;
                FuelPercent = data.NewData.FuelPercent;
                Fuel = data.NewData.Fuel;
                RPMPercent = data.NewData.CarSettings_CurrentDisplayedRPMPercent;
                RPMRedlineReached = data.NewData.CarSettings_RPMRedLineReached > 0;
                // Math.Max avoids dividing by a zero or missing redline: 6000 rpm with a 7500
                // redline gives 80, while a redline of 0 divides by 1 and gives 600000.
                RPMToRedlinePercent =
                    (data.NewData.Rpms / Math.Max(data.NewData.CarSettings_CurrentGearRedLineRPM, 1)) * 100;
                Rpms = data.NewData.Rpms;
                SpeedKmh = data.NewData.SpeedKmh;
                SpeedMph = data.NewData.SpeedMph;
                Turbo = data.NewData.Turbo;
                TurboPercent = data.NewData.TurboPercent;
                AbsEnabled = data.NewData.ABSLevel > 0;
                AbsActive = data.NewData.ABSActive > 0;
                DRSEnabled = data.NewData.DRSEnabled > 0;
                DRSAvailable = data.NewData.DRSAvailable > 0;
                TCEnabled = data.NewData.TCLevel > 0;
                TCActive = data.NewData.TCActive > 0;
                Gear = data.NewData.Gear;
                BlackFlag = data.NewData.Flag_Black > 0;
                YellowFlag = data.NewData.Flag_Yellow > 0;
                WhiteFlag = data.NewData.Flag_White > 0;
                BlueFlag = data.NewData.Flag_Blue > 0;
                GreenFlag = data.NewData.Flag_Green > 0;
                TurnIndicatorLeft = data.NewData.TurnIndicatorLeft > 0;
                TurnIndicatorRight = data.NewData.TurnIndicatorRight > 0;
                CarModel = data.NewData.CarModel;
                CarId = data.NewData.CarId;
                MaxGear = data.NewData.CarSettings_MaxGears.ToString();
                // The two deltas come from the manager's named properties, not from the frame, and
                // are cast straight to double.
                SessionBestDelta = (double) manager.GetPropertyValue(
                    "PersistantTrackerPlugin.SessionBestLiveDeltaSeconds");
                AllTimeBestDelta = (double) manager.GetPropertyValue(
                    "PersistantTrackerPlugin.AllTimeBestLiveDeltaSeconds");
                LowFuelAlert = data.NewData.CarSettings_FuelAlertActive > 0;
                SpotterCarLeft = data.NewData.SpotterCarLeft > 0;
                SpotterCarRight = data.NewData.SpotterCarRight > 0;
                Brake = data.NewData.Brake;

                // A missing OldData counts as 0 rpm. Old 0 and new 850 stamps FrameTime, old 850
                // and new 0 clears it to MinValue, and two non-zero frames leave it unchanged.
                if ((data.OldData?.Rpms ?? 0) == 0 && data.NewData.Rpms > 0)
                {
                    CarStartedTime = data.FrameTime;
                }
                else if((data.OldData?.Rpms ?? 0) > 0 && data.NewData.Rpms == 0)
                {
                    CarStartedTime = DateTime.MinValue;
                }
            }
            else
            {
                CarStartedTime = DateTime.MinValue;
            }
        }

        /// <summary>
        /// When the choice has no CarId, its CarModel is compared with both the current CarModel
        /// and the current CarId; otherwise only the two CarIds are compared, with exact string
        /// equality.
        /// </summary>
        public bool IsMatch(CarChoice carChoice)
        {
            if (string.IsNullOrEmpty(carChoice.CarId))
            {
                return CarModel == carChoice.CarModel || CarId == carChoice.CarModel;
            }

            return carChoice.CarId == CarId;
        }
    }

    /// <summary>
    /// Additional properties needed for testing (LedDumpView).
    /// </summary>
    [Serializable]
    public class TestLedsGameData : LedsGameData
    {
        /// <summary>
        /// CarModel and CarId below read from this object, so values that Update assigns to them
        /// are stored but never returned.
        /// </summary>
        public CarChoice CarChoice { get; } = new CarChoice();
           
        /// <summary>
        /// Default limits for the test inputs; each setter below returns early when the value is
        /// unchanged.
        /// </summary>
        private double fuelMax = 100;
        private double rpmsMax = 10000;
        private double turboMax = 3.5;
                
        private bool turnIndicatorLeftEnabled;
        private bool turnIndicatorRightEnabled;
        private double maxRpm = 10000;
        private ITestDataProvider provider;
                
        
        /// <summary>
        /// Chains to the parameterless constructor so Gear starts as "N" before the provider is
        /// set.
        /// </summary>
        public TestLedsGameData(ITestDataProvider provider) : this()
        {
            Provider = provider;
        }

        #region overrides

        public override string CarModel => CarChoice.CarModel;
        public override string CarId => CarChoice.CarId;

        /// <summary>
        /// Runs before serialized values are applied, so Gear is "N" unless the stream supplies a
        /// gear of its own.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            Gear = Gear ?? "N";
        }

        /// <summary>
        /// The redline is taken as 80% of RPMSMax: with RPMSMax 10000 and Rpms 6000 this gives 6000
        /// / 8000 * 100 = 75. It is JsonIgnore'd because it is computed.
        /// </summary>
        [JsonIgnore]
        public override double RPMToRedlinePercent => (Rpms / (RPMSMax * 0.8)) * 100;

        public int GearEx
        {
            // Integer view of Gear, converted through MatrixFont in both directions. The setter
            // writes Gear only when the integer actually changes.
            get => MatrixFont.GearFromString(Gear);
            set
            {
                if (GearEx == value)
                {
                    return;
                }
                
                Gear = MatrixFont.GearToString(value);
            }
        }

        public TestLedsGameData()
        {
            Gear = "N";
        }

        public double FuelMax
        {
            get => fuelMax;

            set
            {
                if (fuelMax == value)
                {
                    return;
                }

                fuelMax = value;
            }
        }

        public double RPMSMax
        {
            get => rpmsMax;
            set
            {
                if (rpmsMax == value)
                {
                    return;
                }

                rpmsMax = value;
            }
        }

        public double TurboMax
        {
            get => turboMax;

            set
            {
                if (turboMax == value)
                {
                    return;
                }

                turboMax = value;
            }
        }

        /// <summary>
        /// Fuel is returned unchanged, so in the test data Fuel is read as a percentage.
        /// </summary>
        [JsonIgnore]
        public override double FuelPercent => Fuel;

        /// <summary>
        /// These enable flags are the editable inputs; the TurnIndicatorLeft/Right overrides
        /// combine them with the blink helper.
        /// </summary>
        public virtual bool TurnIndicatorLeftEnabled
        {
            get => turnIndicatorLeftEnabled;

            set
            {
                if (turnIndicatorLeftEnabled == value)
                {
                    return;
                }

                turnIndicatorLeftEnabled = value;
            }
        }

        public virtual bool TurnIndicatorRightEnabled
        {
            get => turnIndicatorRightEnabled;

            set
            {
                if (turnIndicatorRightEnabled == value)
                {
                    return;
                }

                turnIndicatorRightEnabled = value;
            }
        }

        /// <summary>
        /// Sign-flipped copies of the base deltas.
        /// </summary>
        public virtual double SessionBestDeltaEx => -SessionBestDelta;

        public virtual double AllTimeBestDeltaEx => -AllTimeBestDelta;

        /// <summary>
        /// These overrides only forward to the base values, which keeps them readable and settable
        /// as before.
        /// </summary>
        public override bool DRSEnabled => base.DRSEnabled;

        public override bool DRSAvailable => base.DRSAvailable;

        /// <summary>
        /// Always reports "8", whatever Update assigns.
        /// </summary>
        [JsonIgnore]
        public override string MaxGear => ("8");

        /// <summary>
        /// True only while the enable flag is set and BlinkExtensions.IsBlinking(true, 660) returns
        /// true.
        /// </summary>
        [JsonIgnore]
        public override bool TurnIndicatorLeft => TurnIndicatorLeftEnabled && BlinkExtensions.IsBlinking(true, 660);

        [JsonIgnore]
        public override bool TurnIndicatorRight => TurnIndicatorRightEnabled && BlinkExtensions.IsBlinking(true, 660);

        /// <summary>
        /// Kept separately from RPMSMax; the Rpms and redline calculations in this class use
        /// RPMSMax.
        /// </summary>
        public double MaxRpm
        {
            get => maxRpm;

            set
            {
                if (maxRpm == value)
                {
                    return;
                }

                maxRpm = value;
            }
        }

        /// <summary>
        /// Rpms is derived from the settable RPMPercent: RPMSMax 10000 and RPMPercent 45 give 4500,
        /// which makes RPMToRedlinePercent 4500 / 8000 * 100 = 56.25.
        /// </summary>
        [JsonIgnore]
        public override double Rpms => RPMSMax * RPMPercent / 100;

        #endregion

        #region non-backing

        /// <summary>
        /// JsonIgnore'd so the provider is not serialized with the test data. The setter uses
        /// object.Equals, so assigning the same instance again does nothing.
        /// </summary>
        [JsonIgnore]
        public ITestDataProvider Provider
        {
            get => this.provider;
            set
            {
                if (Equals(this.provider, value))
                {
                    return;
                }

                this.provider = value;
            }
        }

        #endregion

    }

}
