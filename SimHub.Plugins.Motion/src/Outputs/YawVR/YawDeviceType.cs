namespace SimHub.Plugins.Motion.Outputs.YawVR
{
	/// <summary>
	/// Identifies the YawVR device model.
	/// </summary>
	public enum YawDeviceType
    {
        /// <summary>
        /// YAW V1.
        /// </summary>
        YAW1 = 0,
        /// <summary>
        /// YAW V2.
        /// </summary>
        YAW2 = 1,
        /// <summary>
        /// YAW V3.
        /// </summary>
        YAW3 = 2,
        /// <summary>
        /// The emulator.
        /// </summary>
        EMU = 3
    }
}
