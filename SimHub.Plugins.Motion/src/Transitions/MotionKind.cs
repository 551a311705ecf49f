namespace SimHub.Plugins.Motion.Transitions
{
	/// <summary>
	/// Classifies one axis movement.
	/// </summary>
	public enum MotionKind
	{
		/// <summary>
		/// A movement with finite travel.
		/// </summary>
		Finite,
		/// <summary>
		/// A movement without bounded travel.
		/// </summary>
		Unbounded
	}
}
