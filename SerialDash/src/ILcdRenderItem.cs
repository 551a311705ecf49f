namespace SerialDash
{
    /// <summary>
    /// Abstract item used for rendering on the dash's GLCD
    /// </summary>
    public interface ILcdRenderItem
    {
        /// <summary>
        /// Render the item
        /// </summary>
        /// <param name="controller">Dash controller</param>
        /// <param name="index">Index of item on the GLCD. Not used anymore</param>
        void Write(SerialDashController controller, int index);
    }
}
