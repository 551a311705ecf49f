namespace SimHub.Plugins.Motion.Outputs.SMC3_V2
{
    /// <summary>
    /// Marks the settings an SMC3 V2 output runs with (SMC3OutputV2's TSetting). Written from its callers.
    /// </summary>
    public interface ISMC3_V2OutputSettings
    {
    }
}
