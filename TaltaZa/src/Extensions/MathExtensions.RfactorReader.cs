// Written for the game readers: UnMap, which RfactorReader's LMU settings and the motion
// settings call and no TaltaZa file declared.
namespace TaltaZa.Extensions
{
    public static partial class MathExtensions
    {
        /// <summary>
        /// The inverse of Map with the same bounds: value lies on toMin..toMax and the result on
        /// fromMin..fromMax, so value.Map(a, b, c, d).UnMap(a, b, c, d) gives value back.
        /// </summary>
        public static double UnMap(this double value, double fromMin, double fromMax, double toMin, double toMax, bool clamp = false)
        {
            return value.Map(toMin, toMax, fromMin, fromMax, clamp);
        }
    }
}
