namespace SimHub.Plugins.ExternalSims
{
    /// <summary>
    /// Which game manager reads the sim: V1 ExternalSimManager, V2 ExternalSimManagerV2, V3
    /// ExternalSimManagerV3.
    /// </summary>
    public enum ExternalSimManagerVersion
    {
        V1,
        V2,
        V3
    }
}
