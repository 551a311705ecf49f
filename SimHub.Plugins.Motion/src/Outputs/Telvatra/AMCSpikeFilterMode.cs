namespace SimHub.Plugins.Motion.Outputs.Telvatra
{
	/// <summary>
	/// Selects where the current controller spike filter is configured.
	/// </summary>
	public enum AMCSpikeFilterMode
	{
		/// <summary>
		/// Leaves the controller's stored current spike filter unchanged.
		/// </summary>
		Controller,

		/// <summary>
		/// Disables the controller's current spike filter.
		/// </summary>
		Disabled,

		/// <summary>
		/// Uses the safety settings' current spike filter.
		/// </summary>
		SafetySettings  
	}
}
