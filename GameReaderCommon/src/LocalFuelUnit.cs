/*
 * Unit enums for fuel, pressure, speed and temperature. Each first member is 0, which is the
 * default value.
 */
namespace GameReaderCommon
{
    public enum LocalFuelUnit
    {
        Liters,
        Gallons
    }

    public enum LocalPressureUnit
    {
        Psi,
        Kpa,
        Bar
    }

    public enum LocalSpeedUnit
    {
        Kmh,
        Mph
    }
    public enum LocalTemperatureUnit
    {
        Celcius,
        Fahrenheit,
        Kelvin
    }
}
