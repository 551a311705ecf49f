/*
 * Passes 2 to the DoubleRoundingBase constructor, its only setting.
 */
namespace TaltaZa.WPF.Converters
{
    public class DoubleRounding2DP : DoubleRoundingBase
    {
        public DoubleRounding2DP() : base(2)
        {

        }
    }
}
