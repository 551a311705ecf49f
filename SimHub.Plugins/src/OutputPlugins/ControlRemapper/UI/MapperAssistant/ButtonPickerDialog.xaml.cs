// Written for the mapper assistant: the dialog that MapperAssistantDialog opens to add a
// controller input to a role; no file declared it. The next button or hat direction pressed on the
// controller is added to the role; with AutoNextRole the dialog then waits for the next role's input.
using System;
using System.Linq;
using System.Windows;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models.MapperAssistant;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.UI.MapperAssistant
{
    public partial class ButtonPickerDialog : SHDialogContentBase
    {
        public static readonly DependencyProperty AutoNextRoleProperty = DependencyProperty.Register(
            nameof(AutoNextRole), typeof(bool), typeof(ButtonPickerDialog), new PropertyMetadata(false));

        public static readonly DependencyProperty RoleModelListProperty = DependencyProperty.Register(
            nameof(RoleModelList), typeof(RoleModelList), typeof(ButtonPickerDialog), new PropertyMetadata(null));

        private readonly MapperAssitantModel model;

        public ButtonPickerDialog()
        {
            InitializeComponent();
            ShowCancel = true;
        }

        public ButtonPickerDialog(MapperAssitantModel model, RoleModelList roleModelList) : this()
        {
            this.model = model;
            RoleModelList = roleModelList;
            // The controller raises these events from the pass that reads it, so the handlers hand
            // the work to the UI dispatcher.
            model.ControllerSourceMapping.ControllerState.OnButtonStateChanged += ControllerState_OnButtonStateChanged;
            model.ControllerSourceMapping.ControllerState.OnPOVStateChanged += ControllerState_OnPOVStateChanged;
        }

        public override string Title => "Assign an input";

        public bool AutoNextRole
        {
            get => (bool)GetValue(AutoNextRoleProperty);
            set => SetValue(AutoNextRoleProperty, value);
        }

        public RoleModelList RoleModelList
        {
            get => (RoleModelList)GetValue(RoleModelListProperty);
            set => SetValue(RoleModelListProperty, value);
        }

        public override void Closed()
        {
            // Without unsubscribing, the controller would keep calling into a closed dialog.
            model.ControllerSourceMapping.ControllerState.OnButtonStateChanged -= ControllerState_OnButtonStateChanged;
            model.ControllerSourceMapping.ControllerState.OnPOVStateChanged -= ControllerState_OnPOVStateChanged;
            base.Closed();
        }

        private void ControllerState_OnButtonStateChanged(int buttonId, bool isPressed)
        {
            // Only presses assign an input. Releases are ignored, so releasing the input just
            // assigned adds nothing.
            if (isPressed)
                Application.Current.Dispatcher.Invoke(() => Assign(list => list.AddButton(buttonId, FNKey.None, Models.PressType.During, 500)));
        }

        private void ControllerState_OnPOVStateChanged(int povId, POVDirection direction, bool isPressed)
        {
            if (isPressed)
                Application.Current.Dispatcher.Invoke(() => Assign(list => list.AddPov(povId, direction, FNKey.None, Models.PressType.During, 500)));
        }

        private void Assign(Action<RoleModelList> add)
        {
            // Once the last role is assigned, RoleModelList is null, and inputs arriving before
            // the dialog closes are ignored.
            if (RoleModelList == null)
                return;
            add(RoleModelList);
            // The next role is the one after the current one in model.Mappings. After the last
            // role, or without AutoNextRole, the dialog closes with OK.
            var next = AutoNextRole ? model.Mappings.SkipWhile(i => i != RoleModelList).Skip(1).FirstOrDefault() : null;
            if (next != null)
            {
                RoleModelList = next;
                return;
            }
            RoleModelList = null;
            Close(System.Windows.Forms.DialogResult.OK);
        }
    }
}
