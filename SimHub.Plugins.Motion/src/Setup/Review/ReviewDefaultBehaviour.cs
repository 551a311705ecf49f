namespace SimHub.Plugins.Motion.Setup.Review
{
	/// <summary>
	/// Defines the default behaviour of a Setup Review.
	/// </summary>
	public enum ReviewDefaultBehaviour
    {
		/// <summary>
		/// The review is always required.
		/// </summary>
		Required,
		/// <summary>
		/// The review is required on the initial review only.
		/// </summary>
		InitialReviewOnly,
		/// <summary>
		/// The review is optional.
		/// </summary>
		Optional,
	}
}
