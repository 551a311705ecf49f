namespace SimHub.Plugins.Motion.Transitions
{
	/// <summary>
	/// Protection phase of an axis.
	/// </summary>
	public enum AxisProtectionPhase
	{
		/// <summary>
		/// No protection is in effect.
		/// </summary>
		Unprotected,
		/// <summary>
		/// Normal protected operation.
		/// </summary>
		Protected,
	}
}
