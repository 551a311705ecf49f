/*
 * A WPF lookless control that edits the triggers of one DynamicButtonAction and can fire that
 * action on demand. The constructor binds three routed commands to handlers: two open a
 * ControlPicker dialog to add or change a trigger, and the third removes the trigger passed as the
 * command parameter. The template's "TriggerNow" menu item runs the action's press callbacks
 * directly. Each dependency property has a CLR wrapper whose setter skips equal values and raises
 * PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace SimHub.Plugins.UI
{
    public class DynamicControlsEditor : Control, INotifyPropertyChanged
    {

        public static readonly DependencyProperty DynamicButtonActionProperty = DependencyProperty.Register(nameof(DynamicButtonAction),
        typeof(DynamicButtonAction), typeof(DynamicControlsEditor), new PropertyMetadata(null));

        public static readonly DependencyProperty FriendlyNameProperty = DependencyProperty.Register(nameof(FriendlyName),
        typeof(string), typeof(DynamicControlsEditor), new PropertyMetadata(null));

        public static readonly DependencyProperty ShowLabelProperty = DependencyProperty.Register(nameof(ShowLabel),
         typeof(bool), typeof(DynamicControlsEditor),
         new PropertyMetadata(true));


        static DynamicControlsEditor()
        {
            // Overriding the default style key makes WPF look up a theme style keyed by this type,
            // which is where the control's template comes from.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DynamicControlsEditor),
             new FrameworkPropertyMetadata(typeof(DynamicControlsEditor)));
        }
        public DynamicControlsEditor()
        {
            // The bindings sit on the control itself, so these commands raised from inside its
            // template route up to these handlers, with the trigger carried in the command
            // parameter.
            CommandBindings.Add(new CommandBinding(DynamicControlsEditorCommands.AddTrigger, btnAddMapping_Click));
            CommandBindings.Add(new CommandBinding(DynamicControlsEditorCommands.ChangeTrigger, btnChange_Click));
            CommandBindings.Add(new CommandBinding(DynamicControlsEditorCommands.ClearTrigger, btnDelete_Click));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public override void OnApplyTemplate()
        {
            // The applied template is required to contain a MenuItem named "TriggerNow"; the
            // handler is attached each time a template is applied.
            var mnuTriggerNow = GetTemplateChild("TriggerNow") as MenuItem;
            mnuTriggerNow.Click += TriggerNow_Click;
            base.OnApplyTemplate();
        }

        public DynamicButtonAction DynamicButtonAction
        {
            get { return (DynamicButtonAction)GetValue(DynamicButtonActionProperty); }
            set
            {
                // Bindings and styles set the dependency property without calling this setter, so
                // PropertyChanged here fires only when the value is assigned through the property
                // in code.
                if (Equals(DynamicButtonAction, value))
                {
                    return;
                }

                SetValue(DynamicButtonActionProperty, value);
                OnPropertyChanged(nameof(DynamicButtonAction));
            }
        }
        public string FriendlyName
        {
            get { return (string)GetValue(FriendlyNameProperty); }
            set
            {
                if (string.Equals(FriendlyName, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(FriendlyNameProperty, value);
                OnPropertyChanged(nameof(FriendlyName));
            }
        }
        public bool ShowLabel
        {
            get { return (bool)GetValue(ShowLabelProperty); }
            set
            {
                if (ShowLabel == value)
                {
                    return;
                }

                SetValue(ShowLabelProperty, value);
                OnPropertyChanged(nameof(ShowLabel));
            }
        }
        private void btnAddMapping_Click(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            OpenAdd();
        }

        public void OpenAdd()
        {
            var buttonAction = DynamicButtonAction;
            // The picker starts on the action's default press type and hides the press-type
            // selector when the action's press type is read-only.
            var picker = new ControlPicker()
            {
                PressType = buttonAction.GetDefaultPressType(),
                ShowInputType = (!buttonAction.ReadonlyPressType),
                DynamicButtonAction = DynamicButtonAction
            };
            // The callback receives the chosen mapping and press type and appends them to the
            // action as a new trigger.
            picker.ShowInputDialog(this, PluginManager.Instance,
             (string newmapping, PressType pressType) =>
            {
                buttonAction.AddTrigger(newmapping, pressType);
            }, null);
        }

        private void btnChange_Click(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var buttonAction = DynamicButtonAction;
            // The command parameter is expected to be the trigger row being edited; the picker is
            // prefilled with its current name and press type.
            var selectedTrigger = e.Parameter as DynamicButtonActionTrigger;
            var picker = new ControlPicker()
            {
                TriggerName = selectedTrigger.Trigger,
                PressType = selectedTrigger.PressType,
                ShowInputType = (!buttonAction.ReadonlyPressType),
                DynamicButtonAction = buttonAction
            };
            picker.ShowInputDialog(this, PluginManager.Instance,
             (string newmapping, PressType pressType) =>
                {
                    // The existing trigger object is edited in place rather than replaced in the
                    // action's list.
                    selectedTrigger.Trigger = newmapping;
                    selectedTrigger.PressType = pressType;
                }, null);
        }

        private void btnDelete_Click(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var selectedTrigger = e.Parameter as DynamicButtonActionTrigger;
            // The parameter is cast with `as`, so a parameter that is not a
            // DynamicButtonActionTrigger reaches RemoveTrigger as null.
            DynamicButtonAction.RemoveTrigger(selectedTrigger);
        }

        private async void TriggerNow_Click(object sender, RoutedEventArgs e)
        {
            // A press fallback, when present, stands for the whole press in one call; otherwise a
            // press and release are simulated by calling ActionStart, waiting 75 ms, then calling
            // ActionEnd. The handler is async so the UI thread stays free during the delay.
            if (DynamicButtonAction.PressFallback != null)
            {
                DynamicButtonAction.PressFallback?.Invoke(PluginManager.Instance, "");
            }
            else
            {
                DynamicButtonAction.ActionStart?.Invoke(PluginManager.Instance, "");
                await Task.Delay(75);
                DynamicButtonAction.ActionEnd?.Invoke(PluginManager.Instance, "");
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling member's name when no name is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Virtual so derived controls can intercept or extend change notification.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
