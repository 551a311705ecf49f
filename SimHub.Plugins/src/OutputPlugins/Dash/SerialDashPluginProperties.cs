/*
 * Groups attached properties for LED layout, display intensity and RGB intensity, plus a
 * blink-ratio change event.
 */
namespace SimHub.Plugins.OutputPlugins.Dash;

public class SerialDashPluginProperties
{
    public AttachedProperty<string> CurrentLedLayout = new();
    public AttachedProperty<int> DisplayIntensity = new();
    public AttachedEvent BlinkTriggerRatioChanged = new();
    public AttachedProperty<int> RGBIntensity = new();
}
