namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers
{
    /// <summary>Names of the LED effects' settings that their editors bind to (change notifications).</summary>
    public static class LedPropertyNames
    {
        public const string LedCount = "LedCount";
        public const string StartColor = "StartColor";
        public const string EndColor = "EndColor";
        public const string RightToLeft = "RightToLeft";
        public const string GradientOnAll = "GradientOnAll";
        public const string UseLedDimming = "UseLedDimming";
        public const string FillAllLeds = "FillAllLeds";
    }
}
