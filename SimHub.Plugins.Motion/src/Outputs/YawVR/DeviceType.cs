namespace SimHub.Plugins.Motion.Outputs.YawVR
{
	/// <summary>
	/// Identifies the YawVR device model.
	/// </summary>
	public enum DeviceType
	{
		/// <summary>
		/// YAW V1.
		/// </summary>
		YAW1,
		/// <summary>
		/// YAW V2.
		/// </summary>
		YAW2,
		/// <summary>
		/// YAW V3.
		/// </summary>
		YAW3,
		/// <summary>
		/// Unknown device model.
		/// </summary>
		UNKNOWN
	}
}
