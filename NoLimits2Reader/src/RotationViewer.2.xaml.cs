/*
 * Hosts a WPF window showing a rotation. SetRotation can be called from any thread and applies the
 * new orientation on the window's UI thread.
 */
using System.Windows;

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
        /// Dispatcher.Invoke runs synchronously, so the caller waits while the UI thread converts
        /// the float quaternion to the double-based Media3D one and assigns it.
        /// </summary>
        internal void SetRotation(System.Numerics.Quaternion currentRotation)
        {
            this.Dispatcher.Invoke(() =>
            {
                var quaternion = new System.Windows.Media.Media3D.Quaternion(currentRotation.X, currentRotation.Y, currentRotation.Z, currentRotation.W);
                QuaternionRotation.Quaternion = quaternion;

                return quaternion;
            });
        }
    }
}
