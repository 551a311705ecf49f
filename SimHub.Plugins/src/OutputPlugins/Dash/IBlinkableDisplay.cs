/*
 * Display whose blink frequency can be read and set as an integer.
 */
namespace SimHub.Plugins.OutputPlugins.Dash
{
    public interface IBlinkableDisplay
    {
        int BlinkFrequency { get; set; }
    }
}
