namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Overlays
{
    /// <summary>
    /// Overlay status taking into account overlay mode, game status and overlays positioning conflicts
    /// </summary>
    public enum OverlayStatus
    {
        /// <summary>
        /// Final status, combining mode, game state and editing.
        /// </summary>
        WaitingForGame,
        ForceHidden,
        ForceVisible,
        GameConnected,
        Editing,
        AlwaysVisible
    }
}
