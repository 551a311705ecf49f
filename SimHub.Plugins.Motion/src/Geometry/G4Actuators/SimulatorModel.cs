/*
 * Holds a simulator model's bindable state: position values set up by SetSize(4) in the
 * constructor and a 3D transform, with change notifications woven in by PropertyChanged.
 */
using System.Collections.ObjectModel;
using System.Windows.Media.Media3D;
using PropertyChanged;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Geometry.G4Actuators
{
    [AddINotifyPropertyChangedInterface]
    public class SimulatorModel
    {
        public ObservableCollection<double> Positions { get; } = new ObservableCollection<double>();

        private Transform3D _transform = new MatrixTransform3D();

        public SimulatorModel()
        {
            Positions.SetSize(4);
        }

        public Transform3D Transform
        {
            get => _transform;
            internal set
            {
                // Returning on an equal value skips the assignment, so no woven change
                // notification is raised for it.
                if (Equals(_transform, value)) { return; }
                _transform = value;
            }
        }
    }
}
