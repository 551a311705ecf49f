/*
 * Dialog content with OK and Cancel, titled "Stroke and Heave offset". It carries an
 * ActuatorStrokeLimitAndOffsetOverride in a dependency property for its markup to bind; no edits
 * are made here.
 */
using SimHub.Plugins.Motion.Geometry.G4Actuators;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System.Windows;

namespace SimHub.Plugins.Motion.UI.GeometryOverrides
{
    /// <summary>
    /// Interaction logic for StrokeOverrideDialog.xaml
    /// </summary>
    public partial class StrokeOverrideDialog : SHDialogContentBase
    {
        /// <summary>
        /// Null by default; the override object must be assigned before the dialog is shown for its
        /// fields to appear.
        /// </summary>
        public static readonly DependencyProperty ActuatorStrokeLimitAndOffsetOverrideProperty =
      DependencyProperty.Register("ActuatorStrokeLimitAndOffsetOverride", typeof(ActuatorStrokeLimitAndOffsetOverride), typeof(StrokeOverrideDialog),
      new PropertyMetadata(null));

        public StrokeOverrideDialog()
        {
            this.InitializeComponent();
            ShowOk = true;
            ShowCancel = true;
            Title = "Stroke and Heave offset";
        }

        public ActuatorStrokeLimitAndOffsetOverride ActuatorStrokeLimitAndOffsetOverride
        {
            get { return (ActuatorStrokeLimitAndOffsetOverride)GetValue(ActuatorStrokeLimitAndOffsetOverrideProperty); }
            set { SetValue(ActuatorStrokeLimitAndOffsetOverrideProperty, value); }
        }
    }
}
