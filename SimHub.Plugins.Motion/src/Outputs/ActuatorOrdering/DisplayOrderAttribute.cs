using System;

namespace SimHub.Plugins.Motion.Outputs.ActuatorOrdering
{
	/// <summary>
	/// Attribute to specify the display order of enum values in dropdowns.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class DisplayOrderAttribute : Attribute
	{
		/// <summary>
		/// Sort key for the field's position in a dropdown. Only the ordering between values is
		/// meaningful, so gaps or negative numbers are fine.
		/// </summary>
		public int Order { get; }

		public DisplayOrderAttribute(int order)
		{
			Order = order;
		}
	}
}
