namespace SimHub.Plugins
{
    /// <summary>
    /// How an input runs what it is mapped to.
    /// </summary>
    public enum PressType
    {
        /// <summary>Runs the action on a short press.</summary>
        ShortPress,
        /// <summary>Runs the action on a long press.</summary>
        LongPress,
        /// <summary>Starts the action when pressed and ends it when released.</summary>
        During,
        /// <summary>Runs the action on both short and long presses.</summary>
        ShortAndLongPress,
        /// <summary>An input action: follows the input's state, as During.</summary>
        On,
        /// <summary>Runs the action when the input goes down.</summary>
        Press,
        /// <summary>Runs the action when the input goes up.</summary>
        Release,
        /// <summary>Reported to input listeners when an input goes down.</summary>
        Down,
        /// <summary>Reported to input listeners when an input goes up.</summary>
        Released,
    }
}
