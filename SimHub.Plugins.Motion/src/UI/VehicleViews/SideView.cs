/*
 * Three view directions, valued by order: Side 0, Rear 1, Top 2.
 */
namespace SimHub.Plugins.Motion.UI.VehicleViews
{
	public enum SideView
	{
		Side,
		Rear,
		Top
	}
}
