using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Numerics;

namespace NoLimits2Reader
{
    /// <summary>
    /// Interaction logic for RotationViewer.xaml
    /// </summary>
    public partial class RotationViewer : Window
    {
        public RotationViewer()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Invoke blocks the caller until the UI thread applies the rotation. The quaternion is
        /// copied component by component into the WPF type.
        /// </summary>
        internal void SetRotation(System.Numerics.Quaternion currentRotation)
        {
            this.Dispatcher.Invoke(()=>QuaternionRotation.Quaternion = 
            new System.Windows.Media.Media3D.Quaternion(currentRotation.X,currentRotation.Y, currentRotation.Z,currentRotation.W));
        }
    }
}
