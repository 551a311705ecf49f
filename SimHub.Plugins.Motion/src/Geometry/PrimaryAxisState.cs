/*
 * Holds one actuator role's value as a percentage, and for belt roles its center percent. It
 * raises property-change notifications, and its display name comes from the role's localized
 * description.
 */
using System.ComponentModel;
using PropertyChanged;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using WelraLix;

namespace SimHub.Plugins.Motion.Geometry
{
    [AddINotifyPropertyChangedInterface]
    public class PrimaryAxisState
    {
        public ActuatorRole Role { get; set; }
        public double ValuePercent { get; set; }

        public string DisplayName => WelraLix.EnumLoc.GetDescription(Role);
        public double ValueCenterPercent { get; set; }
    }
}
