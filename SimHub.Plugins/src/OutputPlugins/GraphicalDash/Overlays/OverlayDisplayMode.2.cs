namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Overlays
{
    /// <summary>
    /// Overlay mode chosen by the user
    /// </summary>
    public enum OverlayDisplayMode
    {
        /// <summary>
        /// Auto follows the game state; the Force members override it.
        /// </summary>
        Auto,
        ForceHide,
        ForceShow
    }
}
