/*
 * Dialog content for editing a center-of-rotation offset. The constructor loads the markup,
 * enables OK and Cancel and sets the title, and the caller supplies the offset object through a
 * dependency property that the markup can bind to.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.Motion.UI.GeometryOverrides
{
    /// <summary>
    /// Interaction logic for COROverrideDialog.xaml
    /// </summary>
    public partial class COROverrideDialog : SHDialogContentBase
    {
        public COROverrideDialog()
        {
            InitializeComponent();
            this.ShowOk = true;
            this.ShowCancel = true;
            this.Title = "Center of rotation";
        }

        /// <summary>
        /// The default is null, so the dialog has nothing to edit until a caller assigns an offset
        /// object before showing it.
        /// </summary>
        public static readonly DependencyProperty CenterOfRotationOffsetProperty = DependencyProperty.Register("CenterOfRotationOffset", typeof(CenterOfRotationOffset), typeof(COROverrideDialog), new PropertyMetadata(null));
        public CenterOfRotationOffset CenterOfRotationOffset
        {
            get { return (CenterOfRotationOffset)GetValue(CenterOfRotationOffsetProperty); }
            set { SetValue(CenterOfRotationOffsetProperty, value); }
        }
    }
}
