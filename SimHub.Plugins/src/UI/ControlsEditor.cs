/*
 * Edits the input triggers bound to one plugin action. Setting ActionName builds a
 * ControlsEditorModel from it and FriendlyName. While the control is loaded, the model is rebuilt
 * whenever the plugin manager reports changed input mappings. Add and change open a ControlPicker
 * dialog whose callback writes the chosen trigger and press type into the settings mapping list
 * and saves. Clear removes a mapping from both that list and Model.Triggers. The template's
 * TriggerNow menu item runs the model's action directly.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using TaltaZa.Extensions;

namespace SimHub.Plugins.UI
{
    public class ControlsEditor : UserControl, INotifyPropertyChanged
    {
        #region Commands
        /// <summary>
        /// Points the default style key at this type, so the control takes its look from a theme
        /// style keyed on ControlsEditor; that template must supply the TriggerNow part read in
        /// OnApplyTemplate.
        /// </summary>
        static ControlsEditor()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ControlsEditor),
                new FrameworkPropertyMetadata(typeof(ControlsEditor)));
        }

        public ControlsEditor()
        {
            // Change and clear expect the affected InputMapping as the command parameter, while
            // add ignores it; CanExec lets all three run at any time.
            CommandBindings.Add(new CommandBinding(ControlsEditorModelCommands.AddTrigger, btnAddMapping_Click, CanExec));
            CommandBindings.Add(new CommandBinding(ControlsEditorModelCommands.ChangeTrigger, btnChange_Click, CanExec));
            CommandBindings.Add(new CommandBinding(ControlsEditorModelCommands.ClearTrigger, btnDelete_Click, CanExec));
            // The subscription to the manager's mapping event is tied to Loaded and Unloaded, so
            // an unloaded editor stops rebuilding its model and is not held by the singleton's
            // event.
            Loaded += ControlsEditor_Loaded;
            Unloaded += ControlsEditor_Unloaded;
        }

        private void CanExec(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public override void OnApplyTemplate()
        {
            // The template must contain a MenuItem named TriggerNow; its Click runs the model's
            // action.
            var TriggerNow = this.GetTemplateChild("TriggerNow") as MenuItem;
            TriggerNow.Click += TriggerNow_Click;

            base.OnApplyTemplate();
        }
        #endregion

        #region Model binding
        private void PluginManager_InputMappingsChanged(object sender, EventArgs e)
        {
            Model = new ControlsEditorModel(ActionName, FriendlyName);
        }

        private void ControlsEditor_Unloaded(object sender, RoutedEventArgs e)
        {
            PluginManager.Instance.InputMappingsChanged -= this.PluginManager_InputMappingsChanged;
        }

        private void ControlsEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // A model that already has an action is rebuilt on reload, which picks up mapping
            // changes made while the control was unloaded and not subscribed.
            if (Model != null && Model.Action != null)
                Model = new ControlsEditorModel(ActionName, FriendlyName);
            PluginManager.Instance.InputMappingsChanged += this.PluginManager_InputMappingsChanged;
        }
        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty FriendlyNameProperty =
            DependencyProperty.Register("FriendlyName", typeof(string), typeof(ControlsEditor), 
                new PropertyMetadata(null));

        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(ControlsEditorModel), typeof(ControlsEditor),
                new PropertyMetadata(null));
        /// <summary>
        /// Its change callback, not the CLR setter, rebuilds Model, so bindings that write the
        /// value directly still trigger a rebuild.
        /// </summary>
        public static readonly DependencyProperty ActionNameProperty =
            DependencyProperty.Register("ActionName", typeof(string), typeof(ControlsEditor),
                new PropertyMetadata("", new PropertyChangedCallback(ActionNameChanged)));
        #endregion

        #region CLR properties

        public string FriendlyName
        {
            get { return (string)GetValue(FriendlyNameProperty); }
            set
            {
                // Bindings and styles write through SetValue directly, so this ordinal check and
                // the PropertyChanged notification run only when code assigns the property; the
                // same holds for ActionName.
                if (string.Equals(FriendlyName, value, StringComparison.Ordinal)) return;
                SetValue(FriendlyNameProperty, value);
                OnPropertyChanged();
            }
        }

        public string ActionName
        {
            get { return (string)GetValue(ActionNameProperty); }
            set
            {
                if (string.Equals(ActionName, value, StringComparison.Ordinal)) return;
                SetValue(ActionNameProperty, value);
                OnPropertyChanged();
            }
        }
        public ControlsEditorModel Model
        {
            get { return (ControlsEditorModel)GetValue(ModelProperty); }
            private set
            {
                if (Equals(Model, value)) return;
                SetValue(ModelProperty, value);
                OnPropertyChanged();
            }
        }
        #endregion

        #region Routed events handlers
        private static void ActionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ControlsEditor;
            // A FriendlyName change alone does not rebuild the model; the current FriendlyName is
            // only read here and in the other rebuilds.
            control.Model = new ControlsEditorModel(e.NewValue as string, control.FriendlyName);
        }
        #endregion


        private void btnDelete_Click(object sender, ExecutedRoutedEventArgs e)
        {
            // The mapping is removed from both the settings list and the model's trigger list, so
            // the view updates without a rebuild.
            var mapping = e.Parameter as InputMapping;
            PluginManager.Instance.Settings.InputActionMapping.Remove(mapping);
            Model.Triggers.Remove(mapping);
        }

        private void btnAddMapping_Click(object sender, ExecutedRoutedEventArgs e)
        {
            // Actions marked IsInput default to a Release press type and hide the input type
            // choice; other or unknown actions default to Press and show it.
            var action = PluginManager.Instance.GeneratedActions.GetValueOrDefault(ActionName);
            var controlPicker = new ControlPicker()
            {
                PressType = action?.IsInput == true ? PressType.Release : PressType.Press,
                ActionName = ActionName,
                ShowInputType = action?.IsInput != true
            };
            controlPicker.ShowInputDialog(this, PluginManager.Instance, delegate (string newmapping, PressType pressType)
            {
                var map = new InputMapping()
                {
                    Trigger = newmapping,
                    Target = Model.Action,
                    PressType = pressType
                };

                // Nothing is added when a mapping with the same trigger, press type and target
                // already exists, so picking an existing binding again changes nothing; settings
                // are saved either way.
                if (!PluginManager.Instance.Settings.InputActionMapping.Any(i => i.Trigger == map.Trigger && i.PressType == pressType && i.Target == Model.Action))
                {
                    PluginManager.Instance.Settings.InputActionMapping.Add(map);
                    Model.Triggers.Add(map);
                }
                PluginManager.Instance.SaveSettings();
            });
        }

        private void btnChange_Click(object sender, ExecutedRoutedEventArgs e)
        {
            var trigger = e.Parameter as InputMapping;
            var action = PluginManager.Instance.GeneratedActions.GetValueOrDefault(ActionName);
            var controlPicker = new ControlPicker()
            {
                TriggerName = trigger.Trigger,
                PressType = trigger.PressType,
                ActionName = ActionName,
                ShowInputType = action?.IsInput != true
            };
            controlPicker.ShowInputDialog(this, PluginManager.Instance, delegate (string newmapping, PressType pressType)
            {
                // The picked trigger and press type overwrite the existing mapping object in
                // place, so no list is touched before settings are saved.
                trigger.Trigger = newmapping;
                trigger.PressType = pressType;
                PluginManager.Instance.SaveSettings();
            });
        }

        private void TriggerNow_Click(object sender, RoutedEventArgs e)
        {
            PluginManager.Instance.TriggerAction(Model.Action);
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        
    }
}
