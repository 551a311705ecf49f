// Written for ProfileSettings (its EditGearInputsList_Click opens it): edits the inputs (triggers)
// of MotionPluginSettings.GearInput, adding one through the control picker as the dynamic controls
// editor does, and removing the selected one.
using System.Windows;
using SimHub.Plugins.UI;
using Simhub.Plugins.Motion.Settings;

namespace SimHub.Plugins.Motion.UI
{
    public partial class EditGearInputs : SHDialogContentBase
    {
        /// <summary>
        /// Holds the settings whose GearInput the dialog edits. It must be set before Add or Remove
        /// is clicked, because both handlers read GearInput through it without a null check.
        /// </summary>
        public static readonly DependencyProperty MotionPluginSettingsProperty = DependencyProperty.Register(nameof(MotionPluginSettings), typeof(MotionPluginSettings), typeof(EditGearInputs), new PropertyMetadata(null));

        public EditGearInputs()
        {
            InitializeComponent();

            Title = "Gear inputs";
            ShowOk = true;
        }

        public MotionPluginSettings MotionPluginSettings
        {
            get => (MotionPluginSettings)GetValue(MotionPluginSettingsProperty);
            set => SetValue(MotionPluginSettingsProperty, value);
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            var action = MotionPluginSettings.GearInput;
            // The picker starts at the action's default press type. It hides the press type choice
            // when the action fixes it (ReadonlyPressType).
            var picker = new ControlPicker { PressType = action.GetDefaultPressType(), ShowInputType = !action.ReadonlyPressType, DynamicButtonAction = action };
            // Nothing is added here directly. A trigger reaches AddTrigger only through the
            // callback the picker dialog invokes.
            picker.ShowInputDialog(this, PluginManager.Instance, (trigger, pressType) => action.AddTrigger(trigger, pressType));
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // With no trigger selected, or a selection of another type, nothing is removed.
            if (triggersList.SelectedItem is DynamicButtonActionTrigger trigger)
                MotionPluginSettings.GearInput.RemoveTrigger(trigger);
        }
    }
}
