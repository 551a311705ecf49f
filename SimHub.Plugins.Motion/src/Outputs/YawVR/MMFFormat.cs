using System.Runtime.InteropServices;

namespace SimHub.Plugins.Motion.Outputs.YawVR
{
	/// <summary>
	/// The packet written into the memory-mapped buffer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct MMFFormat
	{
		/// <summary>
		/// The current orientation.
		/// </summary>
		public TrackerData tracker;
		/// <summary>
		/// The rotation height.
		/// </summary>
		public float rotationHeight;
		/// <summary>
		/// The rotation forward offset of the head.
		/// </summary>
		public float rotationForwardHead;
		/// <summary>
		/// Whether 6-DOF mode is active.
		/// </summary>
		public bool sixDof;
		/// <summary>
		/// Whether the position is used.
		/// </summary>
		public bool usePos;
		/// <summary>
		/// The auto-tilt X component.
		/// </summary>
		public float autoX;
		/// <summary>
		/// The auto-tilt Y component.
		/// </summary>
		public float autoY;
		/// <summary>
		/// The control flag.
		/// </summary>
		public bool controlFlag;
	}
}
