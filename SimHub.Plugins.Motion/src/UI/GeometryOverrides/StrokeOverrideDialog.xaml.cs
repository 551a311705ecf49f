/*
 * Dialog content for editing an actuator stroke limit and offset override. The constructor loads
 * the markup, enables OK and Cancel and sets the title. The caller passes in the override object
 * through a dependency property, which the markup can bind to for editing.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.G4Actuators;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.Motion.UI.GeometryOverrides
{
    /// <summary>
    /// Interaction logic for StrokeOverrideDialog.xaml
    /// </summary>
    public partial class StrokeOverrideDialog : SHDialogContentBase
    {
        public StrokeOverrideDialog()
        {
            InitializeComponent();
            this.ShowOk = true;
            this.ShowCancel = true;
            this.Title = "Stroke and Heave offset";
        }

        /// <summary>
        /// The default is null, so a caller must assign the override before the dialog has values
        /// to show or edit.
        /// </summary>
        public static readonly DependencyProperty ActuatorStrokeLimitAndOffsetOverrideProperty = DependencyProperty.Register("ActuatorStrokeLimitAndOffsetOverride", typeof(ActuatorStrokeLimitAndOffsetOverride), typeof(StrokeOverrideDialog), new PropertyMetadata(null));
        public ActuatorStrokeLimitAndOffsetOverride ActuatorStrokeLimitAndOffsetOverride
        {
            get { return (ActuatorStrokeLimitAndOffsetOverride)GetValue(ActuatorStrokeLimitAndOffsetOverrideProperty); }
            set { SetValue(ActuatorStrokeLimitAndOffsetOverrideProperty, value); }
        }
    }
}
