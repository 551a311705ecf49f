namespace LanleLio.Mapper
{
    /// <summary>
    /// One physical LED once a map is exploded: which logical source it shows, in which colour order
    /// and with which brightness.
    /// </summary>
    public interface IMapPrimitive
    {
        int LogicalIdx { get; set; }

        ColorOrder ColorOrder { get; set; }

        BrightnessSource BrightnessSource { get; set; }

        IColorFilter ColorFilter { get; set; }
    }
}
