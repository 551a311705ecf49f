/*
 * Holds input and output limits for the positive and negative directions. Clone copies all four
 * into a new instance, so a caller can change the copy without touching the source.
 */
namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
	public class EffectBounds
	{
		public double MaxInputRangeNegative { get; set; }
		public double MaxInputRangePositive { get; set; }
		public double MaxOutputRangeNegative { get; set; }
		public double MaxOutputRangePositive { get; set; }

		internal EffectBounds Clone() => new()
		{
			MaxInputRangeNegative = this.MaxInputRangeNegative,
			MaxInputRangePositive = this.MaxInputRangePositive,
			MaxOutputRangeNegative = this.MaxOutputRangeNegative,
			MaxOutputRangePositive = this.MaxOutputRangePositive,
		};
	}
}
