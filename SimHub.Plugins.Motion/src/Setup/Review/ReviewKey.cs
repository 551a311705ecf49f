namespace SimHub.Plugins.Motion.Setup.Review
{
	/// <summary>
	/// Key for a recorded Setup Review.
	/// </summary>
	public enum ReviewKey
    {
        /// <summary>
        /// No key.
        /// </summary>
        None,
        /// <summary>
        /// Key for the whole dimensions configuration step.
        /// </summary>
        Dimensions,
		/// <summary>
		/// Key for the device length setting.
		/// </summary>
		Dimensions_Length,
		/// <summary>
		/// Key for the device width setting.
		/// </summary>
		Dimensions_Width,
		/// <summary>
		/// Key for the actuators stroke setting.
		/// </summary>
		Actuators_Stroke,
		/// <summary>
		/// Key for the whole mapping configuration step.
		/// </summary>
		Mapping,
		/// <summary>
		/// Key for the axis mapping.
		/// </summary>
		Mapping_Axis,
		/// <summary>
		/// Key for the controller mapping.
		/// </summary>
		Controller_Mapping,
		/// <summary>
		/// Key for the controller connection.
		/// </summary>
		Controller_Connection,
		/// <summary>
		/// Key for the controller options.
		/// </summary>
		Controller_Options
	}
}
