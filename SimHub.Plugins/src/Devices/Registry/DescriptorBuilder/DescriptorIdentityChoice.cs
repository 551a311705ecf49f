namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    /// <summary>
    /// The identity that a replaced device definition project keeps: its current one (the first, default choice),
    /// or the one of the definition coming in.
    /// </summary>
    public enum DescriptorIdentityChoice
    {
        KeepExisting,
        AcceptIncoming
    }
}
