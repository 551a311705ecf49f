/*
 * A dialog that waits for the user to move a controller axis and reports which one moved. The
 * constructor that takes an AxisMappingModel subscribes to the controller state's axis-change
 * event. The first event to arrive records the axis, that axis's state and the direction of
 * movement, sets an OK result and closes the dialog. Closed removes the subscription. Callers read
 * SelectedAxis and Movement once the dialog has returned OK.
 */
using System.Windows;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models.MapperAssistant;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.UI.MapperAssistant
{
    /// <summary>
    ///     Interaction logic for AxisPickerDialog.xaml
    /// </summary>
    public partial class AxisPickerDialog : SHDialogContentBase
    {
        /// <summary>
        /// Registered as dependency properties so the XAML can bind to the values the event handler
        /// fills in.
        /// </summary>
        public static readonly DependencyProperty MovementProperty = DependencyProperty.Register(
            nameof(Movement), typeof(Movement), typeof(AxisPickerDialog), new PropertyMetadata(Movement.None));

        public static readonly DependencyProperty SelectedAxisProperty = DependencyProperty.Register(
            nameof(SelectedAxis), typeof(Axis), typeof(AxisPickerDialog), new PropertyMetadata(Axis.None));

        public static readonly DependencyProperty TargetAxisStaeProperty = DependencyProperty.Register(
            "TargetAxisStae", typeof(AxisState), typeof(AxisPickerDialog), new PropertyMetadata(null));

        public AxisPickerDialog()
        {
            InitializeComponent();
            ShowCancel = true;
        }

        /// <summary>
        /// The model's ControllerSourceMapping must be non-null, because its ControllerState is
        /// dereferenced at once to subscribe.
        /// </summary>
        public AxisPickerDialog(AxisMappingModel model) : this()
        {
            ControllerSourceMapping = model.ControllerSourceMapping;
            ControllerSourceMapping.ControllerState.OnAxisStateChanged += ControllerState_OnAxisStateChanged;
        }

        /// <summary>
        /// Unsubscribing stops later axis movements from setting values on, or closing, a dialog
        /// that has already closed.
        /// </summary>
        public override void Closed()
        {
            ControllerSourceMapping.ControllerState.OnAxisStateChanged -= ControllerState_OnAxisStateChanged;
        }

        private void ControllerState_OnAxisStateChanged(Axis axisName, Movement movement)
        {
            // Dependency properties must be set on their owning UI thread, so the work is run
            // synchronously through the application dispatcher.
            Application.Current.Dispatcher.Invoke(() =>
            {
                SelectedAxis = axisName;
                TargetAxisState = ControllerSourceMapping.ControllerState.GetAxisState(axisName, 0);
                Movement = movement;
                // The three values are set before the result and Close, so they are already in
                // place when the awaiting caller resumes and checks for OK.
                DialogResult = System.Windows.Forms.DialogResult.OK;
                Close();
            });
        }

        public Movement Movement
        {
            get => (Movement)GetValue(MovementProperty);
            set => SetValue(MovementProperty, value);
        }

        public Axis SelectedAxis
        {
            get => (Axis)GetValue(SelectedAxisProperty);
            set => SetValue(SelectedAxisProperty, value);
        }

        public AxisState TargetAxisState
        {
            get => (AxisState)GetValue(TargetAxisStaeProperty);
            set => SetValue(TargetAxisStaeProperty, value);
        }
        public static readonly DependencyProperty ControllerSourceMappingProperty = DependencyProperty.Register(
           nameof(ControllerSourceMapping), typeof( ControllerSourceMapping), typeof(AxisPickerDialog), new PropertyMetadata(null));

        public ControllerSourceMapping ControllerSourceMapping
        {
            get => ( ControllerSourceMapping)GetValue(ControllerSourceMappingProperty);
            set => SetValue(ControllerSourceMappingProperty, value);
        }
    }
}
