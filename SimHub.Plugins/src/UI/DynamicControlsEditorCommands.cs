/*
 * Declares four routed commands, each named after its own field and owned by
 * DynamicControlsEditorCommands, so that command bindings and buttons can refer to them.
 */
using System.Windows.Input;

namespace SimHub.Plugins.UI
{
    // Routed commands declaration
    public static class DynamicControlsEditorCommands
    {
        public static RoutedCommand AddTrigger = new RoutedCommand(nameof(AddTrigger), typeof(DynamicControlsEditorCommands));
        public static RoutedCommand ChangeTrigger = new RoutedCommand(nameof(ChangeTrigger), typeof(DynamicControlsEditorCommands));
        public static RoutedCommand ClearTrigger = new RoutedCommand(nameof(ClearTrigger), typeof(DynamicControlsEditorCommands));
        public static RoutedCommand TriggerNow = new RoutedCommand(nameof(TriggerNow), typeof(DynamicControlsEditorCommands));
    }
}
