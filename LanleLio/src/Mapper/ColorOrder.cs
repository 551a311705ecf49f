namespace LanleLio.Mapper
{
    /// <summary>
    /// Order in which a physical LED takes its three colour channels; RGB, the default, leaves a colour
    /// as it is.
    /// </summary>
    public enum ColorOrder
    {
        RGB,
        RBG,
        GRB,
        GBR,
        BRG,
        BGR,
    }
}
