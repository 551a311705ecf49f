/*
 * Passes 0 to the DoubleRoundingBase constructor, its only setting.
 */
namespace TaltaZa.WPF.Converters
{
    public class DoubleRounding0DP : DoubleRoundingBase
    {
        public DoubleRounding0DP() : base(0)
        {

        }
    }
}
