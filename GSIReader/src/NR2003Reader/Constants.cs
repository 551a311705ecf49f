/*
 * Fixed upper limits on car and lap counts, as compile-time constants.
 */
namespace NR2003Reader
{
    public static class Constants
    {
        public const int kMaxCars = 48;
        public const int kMaxLaps = 512;
    }
}
