namespace SimHub.Plugins.Motion.UI
{
	/// <summary>
	/// Selects the accessory layout shown for one accessory location.
	/// </summary>
	public enum AccessoriesSimpleDual
	{
		/// <summary>
		/// The accessory is hidden.
		/// </summary>
		Off,
		/// <summary>
		/// Selects the simple layout.
		/// </summary>
		Simple,
		/// <summary>
		/// Selects the dual layout.
		/// </summary>
		Dual,
		/// <summary>
		/// Selects the triple layout.
		/// </summary>
		Triple,
		/// <summary>
		/// Selects the belt force layout.
		/// </summary>
		PTABeltForce
	}
}
