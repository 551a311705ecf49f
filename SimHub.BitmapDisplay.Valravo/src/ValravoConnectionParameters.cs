/*
 * Holds the parameter names used to pick a Valravo device and turn its LEDs on.
 */
namespace SimHub.BitmapDisplay.Valravo
{
    public static class ValravoConnectionParameters
    {
        public const string ManufacturerId = "Valravo.ManufacturerId";
        public const string ProductId = "Valravo.ProductId";
        public const string EnableLeds = "Valravo.EnableLeds";
    }
}
