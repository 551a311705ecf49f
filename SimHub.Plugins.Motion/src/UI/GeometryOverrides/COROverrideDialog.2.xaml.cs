/*
 * Dialog content with OK and Cancel titled "Center of rotation". It exposes a
 * CenterOfRotationOffset dependency property for its markup to bind; the code here neither reads
 * nor changes the offset itself.
 */
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System.Windows;

namespace SimHub.Plugins.Motion.UI.GeometryOverrides
{
    /// <summary>
    /// Interaction logic for COROverrideDialog.xaml
    /// </summary>
    public partial class COROverrideDialog : SHDialogContentBase
    {
        /// <summary>
        /// Defaults to null; the caller supplies the offset object to edit.
        /// </summary>
        public static readonly DependencyProperty CenterOfRotationOffsetProperty =
          DependencyProperty.Register("CenterOfRotationOffset", typeof(CenterOfRotationOffset), typeof(COROverrideDialog),
          new PropertyMetadata(null));

        public COROverrideDialog()
        {
            this.InitializeComponent();
            ShowOk = true;
            ShowCancel = true;
            Title = "Center of rotation";
        }

        public CenterOfRotationOffset CenterOfRotationOffset
        {
            get { return (CenterOfRotationOffset)GetValue(CenterOfRotationOffsetProperty); }
            set { SetValue(CenterOfRotationOffsetProperty, value); }
        }
    }
}
