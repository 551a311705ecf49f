namespace SimHub.Plugins.Motion.Setup
{
	/// <summary>
	/// Groups the settings that are reviewed together.
	/// </summary>
	public enum ReviewAggegatorKind
	{
		/// <summary>
		/// Identifies settings that affect the device geometry.
		/// </summary>
		Geometry,
		/// <summary>
		/// Identifies settings that are part of the secondary geometry.
		/// </summary>
		GeometrySecondary,
		/// <summary>
		/// Identifies controller settings.
		/// </summary>
		Controller
    }
}
