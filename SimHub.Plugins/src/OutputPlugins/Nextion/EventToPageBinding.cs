// Written for the Nextion plugin: a page that a PluginManager event shows for a while.
namespace SimHub.Plugins.OutputPlugins.Nextion
{
    /// <summary>
    /// When the event named EventName is triggered, the page is shown for Duration milliseconds.
    /// </summary>
    public class EventToPageBinding
    {
        public EventToPageBinding(string eventName, int duration)
        {
            EventName = eventName;
            Duration = duration;
        }

        public string EventName { get; }

        public int Duration { get; }
    }
}
