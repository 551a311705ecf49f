/*
 * Named messages that are sent to the PluginManager singleton when triggered. EventMessage keeps a
 * name and a title, and looks up its per-message settings by Code in a dictionary that the
 * manager's settings share. PluginMessage overrides Trigger to route through TriggerPluginMessage
 * instead of TriggerEventMessage. It also adds an overload that appends extra text to the title.
 * When no manager instance exists, triggering does nothing.
 */
namespace SimHub.Plugins
{
    /*
        Reserves itself for special actions that must be applied to the SimHub UI, like displaying messages, overlays or manipulating visuals.
     */
    public class PluginMessage : EventMessage
    {
        public PluginMessage()
        {
        }

        public PluginMessage(string title)
        {
            MessageTitle = title;
        }

        public override void Trigger(string value, double? currentValue = null, double? minValue = null, double? maxValue = null)
        {
            // Here the plain MessageTitle is used, with no suffix.
            PluginManager.Instance?.TriggerPluginMessage(new PluginMessageEventArgs(MessageTitle, value, this, currentValue, minValue, maxValue));
        }
        
        public void Trigger(string title, string value, double? currentValue = null, double? minValue = null, double? maxValue = null)
        {
            // A title of "Pit" and an extra title of "open" gives "Pit open"; a null extra title
            // still leaves a trailing space.
            PluginManager.Instance?.TriggerPluginMessage(new PluginMessageEventArgs(MessageTitle + " " + title, value, this, currentValue, minValue, maxValue));
        }
    }
    
    public class EventMessageSettings
    {
      public bool Enabled { get; set; }
      /// <summary>
      /// Defaults to 5 when no other value is set.
      /// </summary>
      public int Duration { get; set; } = 5;
    }

    public class EventMessage
    {
        /// <summary>
        /// Internal, so only types in this assembly can create or derive a bare EventMessage.
        /// </summary>
        internal EventMessage()
        {
        }

        /**
         * Internal plugin name for event, do not  translate
         */
        public string Name { get; set; }

        /**
         * Description of the state
         */
        public string MessageTitle { get; set; }

        public EventMessageSettings Settings
        {
          get
          {
            // On first access for a Code, a default entry (disabled, Duration 5) is created and
            // stored, so later reads return the same object.
            if(!SettingsCollection.ContainsKey(Code))
              SettingsCollection[Code] = new EventMessageSettings();
            return SettingsCollection[Code];
          }
        }

        private System.Collections.Generic.Dictionary<string, EventMessageSettings> SettingsCollection => PluginManager.Instance?.Settings.EventMessageSettings;

        /// <summary>
        /// Code is the dictionary key; it falls back to MessageTitle when Name is null, so two
        /// messages with the same resulting Code share settings.
        /// </summary>
        public string Code => Name ?? MessageTitle;

        public virtual void Trigger(string value, double? currentValue=null, double? minValue=null, double? maxValue=null)
        {
            PluginManager.Instance?.TriggerEventMessage(new EventMessageEventArgs(MessageTitle, value, this, currentValue, minValue, maxValue));
        }
    }
}
