/*
 * Dialog for editing a trigger-to-target mapping. FillModel loads the sorted trigger and target
 * lists and a copy of the mapping into a single model. The caller then awaits the dialog, and
 * HandleResult calls the OK or cancel callback depending on whether the OK button set the Ok flag.
 * For input mappings, the dialog listens to PluginManager input while it is open. A pressed input
 * becomes the edited trigger and is added to the list if it is new. HandleResult and Closed both
 * remove that listener.
 */
using SimHub.Plugins;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using TaltaZa;
using Action = System.Action;

namespace SimHubWPF.Controls
{

    public partial class MappingPicker : SHDialogContentBase
    {
        /// <summary>
        /// Created once and used as the DataContext; FillModel refills it each time the dialog is
        /// shown.
        /// </summary>
        private MappingPickerModel Model;
        public MappingPicker()
        {
            InitializeComponent();

            Model = new MappingPickerModel();
            DataContext = Model;
        }

        /// <summary>
        /// Stays false unless btnOk is clicked, so closing the dialog any other way runs the cancel
        /// callback.
        /// </summary>
        private bool Ok;

        public override void Closed()
        {
            // Removing a handler that was never added does nothing, so this also runs without
            // effect for plain ShowDialog.
            MainWindow.PluginManager.InputTriggered -= PluginManager_InputTriggered;
            base.Closed();
        }

        /// <summary>
        /// This path never subscribes to input events, so the trigger can only be chosen through
        /// the UI.
        /// </summary>
        public async Task ShowDialog(FrameworkElement source, PluginManager pluginManager, System.Collections.Generic.List<string> triggers, System.Collections.Generic.List<string> targets, Mapping mapping, System.Action<Mapping> OnOkAction, Action OnCancelAction = null)
        {
            FillModel(triggers, targets, mapping);

            await ShowDialogWindowAsync(source);

            HandleResult(OnOkAction, OnCancelAction);
        }

        private bool PluginManager_InputTriggered(string input, PressType pressType)
        {
            if (pressType == PressType.Released)
            {
                // Releases never edit the model; they return the same flag as mapping mode.
                return Model.IsInputMapping;
            }
            // The lock makes overlapping input events run one at a time.
            lock (this)
            {
                bool result = false;
                bool targetfocused = false;
                // IsFocused is read on the UI thread, and Wait blocks until the value is
                // available. When the target box has focus, input is not captured as a trigger.
                Dispatcher.InvokeAsync(() =>
                {
                    targetfocused = targetTextBox.IsFocused;
                }).Wait();

                if (Model.IsInputMapping && !targetfocused)
                {
                    // For example, input "X" that is not in the list is added on the UI thread,
                    // the view is refreshed and "X" becomes the trigger. An input already in the
                    // list is only selected.
                    if (!Model.Triggers.Any(i => i.Key == input))
                    {
                        Dispatcher.InvokeAsync(() =>
                        {
                            Model.Triggers.Add(new MappingTrigger() { Key = input });
                            Model.TriggersView.Refresh();
                            Model.Edited.Trigger = input;
                        }).Wait();
                        result = true;
                    }
                    else
                    {
                        Model.Edited.Trigger = input;
                        result = true;
                    }

                }
                else
                {
                    result = false;
                }
                return result;
            }
        }

        public async Task ShowInputDialog(FrameworkElement source, PluginManager pluginManager, System.Collections.Generic.List<string> triggers, System.Collections.Generic.List<string> targets, InputMapping mapping, System.Action<InputMapping> OnOkAction, Action OnCancelAction = null)
        {
            FillModel(triggers, targets, mapping);
            // Subscribing before the dialog opens captures inputs pressed while it is shown.
            MainWindow.PluginManager.InputTriggered += PluginManager_InputTriggered;
            await ShowDialogWindowAsync(source);

            HandleResult(OnOkAction, OnCancelAction);
        }

        private void HandleResult<T>(System.Action<T> OnOkAction, System.Action OnCancelAction) where T : Mapping
        {
            MainWindow.PluginManager.InputTriggered -= PluginManager_InputTriggered;
            if (Ok)
            {
                // Edited is cast to the callback's mapping type before being handed over.
                OnOkAction?.Invoke((T)Model.Edited);
            }
            else
            {
                OnCancelAction?.Invoke();

            }

        }

        private void FillModel(System.Collections.Generic.List<string> triggers, System.Collections.Generic.List<string> targets, Mapping mapping)
        {
            Model.Triggers.Clear();
            // Keys are sorted with the default string comparer. Each one is wrapped in a
            // MappingTrigger, and the same applies to targets below.
            foreach (var s in triggers.OrderBy(i => i))
            {
                Model.Triggers.Add(new MappingTrigger() { Key = s });
            }

            Model.Targets.Clear();
            foreach (var s in targets.OrderBy(i => i))
            {
                Model.Targets.Add(new MappingTrigger() { Key = s });
            }
            // A null mapping starts from a new Mapping; edits go to the JsonClone result, which
            // the OK callback later receives.
            Model.Edited = (mapping ?? new Mapping()).JsonClone();

        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Ok = true;
            Close();
        }


        private void btnTriggerActionNow_Click(object sender, RoutedEventArgs e)
        {
            // A blank or whitespace target is ignored, and any exception thrown by TriggerAction
            // is caught and discarded.
            if (!string.IsNullOrWhiteSpace(Model.Edited.Target))
            {
                try
                {
                    MainWindow.PluginManager.TriggerAction(Model.Edited.Target);
                }
                catch(System.Exception)
                { 

                }
            }
        }
    }
}
