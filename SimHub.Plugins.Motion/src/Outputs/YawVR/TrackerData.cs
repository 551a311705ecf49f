using System.Runtime.InteropServices;

namespace SimHub.Plugins.Motion.Outputs.YawVR
{
	/// <summary>
	/// The tracker sub-structure of MMFFormat.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct TrackerData
	{
		/// <summary>
		/// The yaw.
		/// </summary>
		public float yaw;
		/// <summary>
		/// The pitch.
		/// </summary>
		public float pitch;
		/// <summary>
		/// The roll.
		/// </summary>
		public float roll;
		/// <summary>
		/// The device battery level.
		/// </summary>
		public float battery;
	}
}
