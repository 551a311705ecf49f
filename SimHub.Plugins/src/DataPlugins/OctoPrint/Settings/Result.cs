namespace SimHub.Plugins.DataPlugins.OctoPrint.Settings
{
    /// <summary>
    /// The settings response: one property per section mapped in Settings.cs, named as its JSON key.
    /// </summary>
    [Api("/api/settings")]
    public class Result : ResultBase
    {
        public Api api { get; set; }
        public Appearance appearance { get; set; }
        public Feature feature { get; set; }
        public Folder folder { get; set; }
        public Printer printer { get; set; }
        public Serial serial { get; set; }
        public System system { get; set; }
        public Temperature temperature { get; set; }
        public Terminalfilter[] terminalFilters { get; set; }
        public Webcam webcam { get; set; }
        public Cura cura { get; set; }
    }
}
