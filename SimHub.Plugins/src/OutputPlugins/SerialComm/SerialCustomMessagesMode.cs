namespace SimHub.Plugins.OutputPlugins.SerialComm
{
    /// <summary>
    /// Where the custom serial messages of a standard serial device come from: shipped in its device definition,
    /// or edited by the user.
    /// </summary>
    public enum SerialCustomMessagesMode
    {
        ShipInDefinition,
        UserEditable
    }
}
