/*
 * Passes 1 to the DoubleRoundingBase constructor, its only setting.
 */
namespace TaltaZa.WPF.Converters
{
    public class DoubleRounding1DP : DoubleRoundingBase
    {
        public DoubleRounding1DP():base(1)
        {

        }
    }
}
