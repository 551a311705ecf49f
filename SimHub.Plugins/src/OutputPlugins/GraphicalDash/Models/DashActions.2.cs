namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// Actions Triggered from outside world
    /// </summary>
    public enum DashActions { 
        /// <summary>
        /// Values are explicit and not in order; 3 is unused, so never rely on declaration order.
        /// </summary>
        Unset,
        PreviousScreen=6,
        NextScreen=7,
        FirstScreen=8,

        ActionA=1, ActionB=2, ActionC=4, ActionD=5
    };
}
