/*
 * Keeps the chosen pressure, temperature, fuel and speed units as enum values and mirrors all four
 * as strings, refreshing every string whenever any unit is set.
 */
namespace GameReaderCommon
{
    public class GameUnitSettings
    {
        private LocalPressureUnit localPressureUnit;
        private LocalTemperatureUnit localTemperatureUnit;
        private LocalFuelUnit localFuelUnit;
        private LocalSpeedUnit localSpeedUnit;

        public GameUnitSettings()
        {
            // Fills the strings at construction so they show the enums' default values before any
            // setter runs.
            UpdateUnitStrings();
        }

        /// <summary>
        /// Each string is the enum's ToString result, normally the member name.
        /// </summary>
        private void UpdateUnitStrings()
        {
            LocalPressureUnitString = LocalPressureUnit.ToString();
            LocalTemperatureUnitString = LocalTemperatureUnit.ToString();
            LocalFuelUnitString = LocalFuelUnit.ToString();
            LocalSpeedUnitString = LocalSpeedUnit.ToString();
        }

        public LocalPressureUnit LocalPressureUnit
        {
            get => localPressureUnit;
            set
            {
                localPressureUnit = value;
                UpdateUnitStrings();
            }
        }

        public LocalTemperatureUnit LocalTemperatureUnit
        {
            get => localTemperatureUnit;
            set
            {
                localTemperatureUnit = value;
                UpdateUnitStrings();
            }
        }

        public LocalFuelUnit LocalFuelUnit
        {
            get => localFuelUnit;
            set
            {
                localFuelUnit = value;
                UpdateUnitStrings();
            }
        }

        public LocalSpeedUnit LocalSpeedUnit
        {
            get => localSpeedUnit;
            set
            {
                localSpeedUnit = value;
                UpdateUnitStrings();
            }
        }

        /// <summary>
        /// These setters are public, so a string written directly can disagree with its enum until
        /// the next unit setter rewrites all four.
        /// </summary>
        public string LocalPressureUnitString { get; set; }
        public string LocalTemperatureUnitString { get; set; }
        public string LocalFuelUnitString { get; set; }
        public string LocalSpeedUnitString { get; set; }

    }
}
