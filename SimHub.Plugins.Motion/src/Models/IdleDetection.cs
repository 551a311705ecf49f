namespace Simhub.Plugins.Motion.Models
{
	/// <summary>
	/// Inactivity Detection setting; defines when an axis is counted as idle.
	/// </summary>
	public enum IdleDetection
	{
		/// <summary>
		/// Counts idle depending on the game being connected or paused and on its process.
		/// </summary>
		GameConnectOrPausedAndProcess,
		/// <summary>
		/// Counts idle depending on the game being connected or paused.
		/// </summary>
		GameConnectedOrPaused,
		/// <summary>
		/// Counts idle depending on the game being connected and not paused.
		/// </summary>
		GameConnectedNotPaused
	}
}
