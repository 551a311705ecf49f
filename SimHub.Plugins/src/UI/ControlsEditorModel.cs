/*
 * Holds one input action's name, the label to show for it, and the input mappings whose Target
 * equals the action name, ignoring case. The mappings are read from the plugin manager's settings
 * once, in the constructor. A static class declares the routed commands for adding, changing and
 * clearing a trigger, and for firing it now.
 */
using PropertyChanged;
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace SimHub.Plugins.UI
{
    public  class ControlsEditorModel : INotifyPropertyChanged
    {
        public  event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Stays empty when there is no plugin manager instance or when the action name is null.
        /// </summary>
        public ObservableCollection<InputMapping> Triggers { get; set; } = new ObservableCollection<InputMapping>();
        public string Action { get; set; }
        
        public string FriendlyName { get; set; }
        
        public ControlsEditorModel(string ActionName, string friendlyName)
        {
            
            Action = ActionName;
            // A null friendly name falls back to the action name, so the label is never null
            // unless both are null.
            FriendlyName = friendlyName ?? ActionName;

            if (PluginManager.Instance!=null)
            {
                if (ActionName != null && PluginManager.Instance!=null)
                {
                    
                    // The ObservableCollection constructor copies the filtered items into a new
                    // list, so adding or removing items here leaves the settings list unchanged.
                    Triggers = new ObservableCollection< InputMapping >(PluginManager.Instance.Settings.InputActionMapping.Where(j => ActionName.Equals(j.Target, StringComparison.InvariantCultureIgnoreCase)));
                }
            }

            

        }

    }

    public static class ControlsEditorModelCommands
    {
        /// <summary>
        /// Every command uses this static class as its owner type.
        /// </summary>
        public static RoutedCommand AddTrigger = new RoutedCommand("AddTrigger", typeof(ControlsEditorModelCommands));
        public static RoutedCommand ChangeTrigger = new RoutedCommand("ChangeTrigger", typeof(ControlsEditorModelCommands));
        public static RoutedCommand ClearTrigger = new RoutedCommand("ClearTrigger", typeof(ControlsEditorModelCommands));

        public static RoutedCommand TriggerNow = new RoutedCommand("TriggerNow", typeof(ControlsEditorModelCommands));
        
        
    }
}
