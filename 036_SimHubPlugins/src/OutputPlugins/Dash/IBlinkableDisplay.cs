namespace SimHub.Plugins.OutputPlugins.Dash
{
    public interface IBlinkableDisplay
    {
        int BlinkFrequency { get; set; }
    }
}
