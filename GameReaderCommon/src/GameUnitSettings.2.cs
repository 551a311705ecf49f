/*
 * Groups the pressure, temperature, fuel and speed units used to show game values.
 */
namespace GameReaderCommon
{
    public class GameUnitSettings
    {
        public LocalPressureUnit LocalPressureUnit { get; set; }
        public LocalTemperatureUnit LocalTemperatureUnit { get; set; }
        public LocalFuelUnit LocalFuelUnit { get; set; }
        public LocalSpeedUnit LocalSpeedUnit { get; set; }
    }
}
