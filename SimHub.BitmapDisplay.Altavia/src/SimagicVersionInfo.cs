namespace SimHub.BitmapDisplay.Altavia
{
    /// <summary>
    /// The screen of a Simagic display: its size in pixels, as the product id or the dash tells it.
    /// </summary>
    public class SimagicVersionInfo
    {
        public ushort Width { get; set; }

        public ushort Height { get; set; }
    }

    /// <summary>
    /// What a service knows of the display it has opened.
    /// </summary>
    public class SimagicInstanceInfo
    {
        public SimagicVersionInfo Model { get; set; }
    }
}
