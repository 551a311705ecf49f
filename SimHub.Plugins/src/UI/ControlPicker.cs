/*
 * Lets the user pick an input trigger in a dialog. While ShowInputDialog is open, PluginManager
 * hands each input to PluginManager_InputTriggered as its InputFilter. That handler records the
 * trigger name on the UI thread and refreshes the mappings and dynamic actions already bound to
 * it. The dialog also lists the input plugins with their enabled state and lets the user enable a
 * plugin, install the plugin through StreamDeckHelperInstance, or delete conflicting bindings. On
 * close, the filter is cleared and either the OK callback (with TriggerName and PressType) or the
 * cancel callback runs, chosen by IsOk. Closed disposes the helper made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SimHub.Plugins.UI
{
    /// <summary>
    /// Displays controls to pick a Control title from plugins
    /// </summary>
    public partial class ControlPicker : SHDialogContentBase
    {
        public static readonly DependencyProperty EnabledPluginsProperty = DependencyProperty.Register("EnabledPlugins", typeof(IEnumerable<EnabledPlugin>), typeof(ControlPicker), new PropertyMetadata(null));
        public static readonly DependencyProperty StreamDeckHelperInstanceProperty = DependencyProperty.Register("StreamDeckHelperInstance", typeof(OutputPlugins.ControlRemapper.Helpers.StreamDeckHelperInstance), typeof(ControlPicker), new PropertyMetadata(null));
        public static readonly DependencyProperty ShowInputTypeProperty = DependencyProperty.Register("ShowInputType", typeof(bool), typeof(ControlPicker), new PropertyMetadata(true));
        public static readonly DependencyProperty TriggerNameProperty = DependencyProperty.Register("TriggerName", typeof(string), typeof(ControlPicker), new PropertyMetadata(null));
        /// <summary>
        /// The default list comes from the metadata, so every ControlPicker shares that one
        /// instance until UpdateUsages assigns a new list.
        /// </summary>
        public static readonly DependencyProperty ExistingDynamicActionsProperty = DependencyProperty.Register("ExistingDynamicActions", typeof(List<DynamicButtonAction>), typeof(ControlPicker), new PropertyMetadata(new List<DynamicButtonAction>()));
        public static readonly DependencyProperty DynamicButtonActionProperty = DependencyProperty.Register("DynamicButtonAction", typeof(DynamicButtonAction), typeof(ControlPicker), new PropertyMetadata(null));
        public static readonly DependencyProperty ExistingMappingsProperty = DependencyProperty.Register("ExistingMappings", typeof(List<InputMapping>), typeof(ControlPicker), new PropertyMetadata(new List<InputMapping>()));
        public static readonly DependencyProperty HasExistingMappingsProperty = DependencyProperty.Register("HasExistingMappings", typeof(bool), typeof(ControlPicker), new PropertyMetadata(false));
        public static readonly DependencyProperty ActionNameProperty = DependencyProperty.Register("ActionName", typeof(string), typeof(ControlPicker), new PropertyMetadata(null));
        public static readonly DependencyProperty PressTypeProperty = DependencyProperty.Register("PressType", typeof(PressType), typeof(ControlPicker), new PropertyMetadata(PressType.ShortPress));

        public override string Title => WelraLix.SLoc.GetValue("ControlPicker_WindowTitle", "Pick a control");
        /// <summary>
        /// Only btnOk_Click sets this. The close callbacks read it to choose between OnOkAction and
        /// OnCancelAction.
        /// </summary>
        private bool IsOk;

        public ControlPicker()
        {
            InitializeComponent();

            ShowLowerContentBar = false;

            // XAML bindings resolve against this control's own dependency properties.
            this.DataContext = this;

            UpdateEnabledPlugins();

            // Each dialog creates its own helper, and Closed disposes it.
            StreamDeckHelperInstance = new SimHub.Plugins.OutputPlugins.ControlRemapper.Helpers.StreamDeckHelperInstance("com.wotever.simhubtrigger.sdPlugin", true);
        }

        private void UpdateEnabledPlugins()
        {
            // MidiPlugin gets sort key 1 and every other type gets 0. OrderBy is stable, so the
            // other plugins keep the resolver's order: [Midi, A, B] becomes [A, B, Midi].
            var plugins = PluginFinder.GetResolver("IInputPlugins", typeof(IInputPlugin)).GetPlugins();
            // Enabled is true when any running plugin instance has exactly this type. Select is
            // deferred, so each enumeration of EnabledPlugins rebuilds the rows.
            EnabledPlugins = plugins.OrderBy(i => i == typeof(SimHub.Plugins.InputPlugins.MIDI.MidiPlugin) ? 1 : 0).Select(i => new EnabledPlugin { Name = PluginFinder.GetName(i), Enabled = PluginManager.Instance.GetPlugins().Any(j => j.GetType() == i), Type = i });
        }

        public IEnumerable<EnabledPlugin> EnabledPlugins
        {
            get { return (IEnumerable<EnabledPlugin>)this.GetValue(EnabledPluginsProperty); }
            set { this.SetValue(EnabledPluginsProperty, value); }
        }


        /// <summary>
        /// A row of the plugin list; enablePlugin reads Type from the row's data context.
        /// </summary>
        public class EnabledPlugin
        {
            public string Name { get; set; }
            public bool Enabled { get; set; }

            public Type Type { get; set; }
        }

        public SimHub.Plugins.OutputPlugins.ControlRemapper.Helpers.StreamDeckHelperInstance StreamDeckHelperInstance
        {
            get { return (SimHub.Plugins.OutputPlugins.ControlRemapper.Helpers.StreamDeckHelperInstance)this.GetValue(StreamDeckHelperInstanceProperty); }
            set { this.SetValue(StreamDeckHelperInstanceProperty, value); }
        }

        public bool ShowInputType
        {
            get { return (bool)this.GetValue(ShowInputTypeProperty); }
            set { this.SetValue(ShowInputTypeProperty, value); }
        }

        public override void Closed()
        {
            PluginManager.Instance.InputTriggered -= PluginManager_InputTriggered;
            // Clearing the filter stops PluginManager from handing inputs to this dialog after it
            // has closed.
            PluginManager.Instance.InputFilter = null;

            StreamDeckHelperInstance.Dispose();

            base.Closed();
        }

        /// <summary>
        /// Unlike ShowInputDialog, this sets no InputFilter, so TriggerName keeps whatever value
        /// the caller bound before showing.
        /// </summary>
        public void ShowDialog(FrameworkElement Parent, PluginManager pluginManager, Mapping mapping, Action<string, PressType> OnOkAction, Action OnCancelAction)
        {
            ShowDialogWindow(Parent, () =>
            {
                PluginManager.Instance.InputFilter = null;

                if (IsOk)
                {
                    OnOkAction?.Invoke(TriggerName, PressType);
                }
                else
                {
                    OnCancelAction?.Invoke();
                }
            }, DialogOptions.None);
        }

        public void ShowInputDialog(FrameworkElement owner, PluginManager pluginManager, Action<string, PressType> OnOkAction, Action OnCancelAction = null)
        {
            // The filter is set before the window opens so the first press is captured. The close
            // callback resets it to null.
            PluginManager.Instance.InputFilter = PluginManager_InputTriggered;

            ShowDialogWindow(owner, () =>
            {
                PluginManager.Instance.InputFilter = null;

                if (IsOk)
                {
                    OnOkAction?.Invoke(TriggerName, PressType);
                }
                else
                {
                    OnCancelAction?.Invoke();
                }
            }, DialogOptions.None);
        }

        public string TriggerName
        {
            get { return (string)this.GetValue(TriggerNameProperty); }
            set { this.SetValue(TriggerNameProperty, value); }
        }

        private bool IsRole(string input)
        {
            // A role trigger is one whose name starts with the name PluginManager gives
            // ControlMapperPlugin. A null input gives false.
            return input?.StartsWith(PluginManager.GetInstance().GetName("", typeof(SimHub.Plugins.OutputPlugins.ControlRemapper.ControlMapperPlugin))) ?? false;
        }

        /// <summary>
        /// Time of the last role trigger, read and written only inside lock(this).
        /// </summary>
        DateTime lastRoleReceived;
        /// <summary>
        /// Every path returns true. Long presses return at once, without changing TriggerName.
        /// </summary>
        private bool PluginManager_InputTriggered(string input, PressType pressType)
        {
            if (pressType == PressType.LongPress)
            {
                return true;
            }

            // The lock serialises calls from input threads, so checking and updating
            // lastRoleReceived cannot interleave. Example: a role arrives at t=0 ms; a plain input
            // at t=100 ms is dropped; one at t=300 ms is recorded.
            lock (this)
            {
                // if previous press trigger a ROLE, we should skip the next few generic trigger which are automatically sent

                if (!IsRole(input))
                {
                    if ((DateTime.Now - lastRoleReceived).TotalMilliseconds < 250)
                    {
                        return true; // ignore that trigger
                    }
                }
                else
                {
                    lastRoleReceived = DateTime.Now;
                }
                // Dependency properties must be set on the dispatcher thread. Wait blocks the
                // input thread, still holding the lock, until TriggerName and the usages are
                // updated, so presses are applied in order.
                this.Dispatcher.InvokeAsync(() =>
                {
                    TriggerName = input;
                    UpdateUsages();
                }).Wait();
            }

            return true;
        }

        public List<DynamicButtonAction> ExistingDynamicActions
        {
            get { return (List<DynamicButtonAction>)this.GetValue(ExistingDynamicActionsProperty); }
            set { this.SetValue(ExistingDynamicActionsProperty, value); }
        }

        public DynamicButtonAction DynamicButtonAction
        {
            get { return (DynamicButtonAction)this.GetValue(DynamicButtonActionProperty); }
            set { this.SetValue(DynamicButtonActionProperty, value); }
        }

        public List<InputMapping> ExistingMappings
        {
            get { return (List<InputMapping>)this.GetValue(ExistingMappingsProperty); }
            set { this.SetValue(ExistingMappingsProperty, value); }
        }

        private void UpdateUsages()
        {
            // Finds mappings whose Trigger equals TriggerName, ignoring case. Mappings for
            // ActionName are excluded. A null Trigger counts as no match.
            var existing = PluginManager.Instance.Settings.InputActionMapping.Where(i => i.Trigger?.Equals(TriggerName, StringComparison.InvariantCultureIgnoreCase) ?? false).Where(i => i.TriggerAction != ActionName).ToList();

            var dynActions = new List<DynamicButtonAction>();
            foreach (var plugin in PluginManager.Instance.GetPlugins<IDynamicActionPlugin>())
            {
                foreach (var dynAction in plugin.GetDynamicButtonActions())
                {
                    foreach (var trigger in dynAction.GetTriggers())
                    {
                        // Dynamic actions are matched per trigger, ignoring case. The action held
                        // in DynamicButtonAction is excluded.
                        if ((trigger.Trigger?.Equals(TriggerName, StringComparison.InvariantCultureIgnoreCase) ?? false) && this.DynamicButtonAction != dynAction)
                        {
                            dynActions.Add(dynAction);
                        }
                    }
                }
            }
            this.ExistingDynamicActions = dynActions;
            this.ExistingMappings = existing;

            // True when either list has an entry.
            HasExistingMappings = dynActions.Count > 0 || existing.Count > 0;
        }

        public bool HasExistingMappings
        {
            get { return (bool)this.GetValue(HasExistingMappingsProperty); }
            set { this.SetValue(HasExistingMappingsProperty, value); }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            IsOk = true;
            Close();
        }

        public string ActionName
        {
            get { return (string)this.GetValue(ActionNameProperty); }
            set { this.SetValue(ActionNameProperty, value); }
        }

        public PressType PressType
        {
            get { return (PressType)this.GetValue(PressTypeProperty); }
            set { this.SetValue(PressTypeProperty, value); }
        }

        private void SHButtonSecondary_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DeleteExisting_Click(object sender, RoutedEventArgs e)
        {
            // The clicked row's data context is the InputMapping to delete. Removing it from
            // settings and re-running UpdateUsages refreshes both lists.
            var dc = (sender as FrameworkElement).DataContext;
            var inputMapping = dc as InputMapping;
            PluginManager.Instance.Settings.InputActionMapping.Remove(inputMapping);
            UpdateUsages();
        }

        private void DeleteExistingDynamic_Click(object sender, RoutedEventArgs e)
        {
            var dc = (sender as FrameworkElement).DataContext;
            (dc as DynamicButtonAction).RemoveTrigger(TriggerName);
            UpdateUsages();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // IsOk stays false, so the close callback runs OnCancelAction.
            Close(System.Windows.Forms.DialogResult.Cancel);
        }

        private void installStreamDeckPlugin_Click(object sender, RoutedEventArgs e)
        {
            StreamDeckHelperInstance.InstallPlugin();
        }
        private async void enablePlugin(object sender, RoutedEventArgs e)
        {
            var enabledPlugin = (sender as FrameworkElement).GetDataContext<EnabledPlugin>();
            var ptype = enabledPlugin.Type;
            // When activation requires a reload, any answer other than Yes aborts. On Yes the
            // dialog closes first, with IsOk false, so the cancel callback runs before the plugin
            // is enabled.
            if (PluginManager.Instance.PluginActivationRequiresReload(ptype))
            {
                if (await SimHub.Plugins.Styles.SHMessageBox.Show(WelraLix.SLoc.GetValue("ControlPicker_EnablePluginRequiresReload", "Enabling this plugin requires a reload of the current game. Do you want to continue?"), "Plugin activation", MessageBoxButton.YesNo, MessageBoxImage.Question) != System.Windows.Forms.DialogResult.Yes)
                {
                    return;
                }

                Close();
            }

            PluginManager.Instance.EnablePlugin(ptype);
            // Rebuilds the rows so the Enabled flags show the newly enabled plugin.
            UpdateEnabledPlugins();
        }
    }
}
