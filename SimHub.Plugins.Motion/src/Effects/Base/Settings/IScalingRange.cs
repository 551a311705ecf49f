/*
 * Pairs a settable Input value with an Output value for one MotionAxis, with unit labels. It
 * declares its own PropertyChanged event without inheriting INotifyPropertyChanged.
 */
using SimHub.Plugins.Motion.Models;
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public interface IScalingRange
    {
        double Input { get; set; }
        double Output { get; set; }
        UnitKind InputUnit { get; }
        MotionAxis Axis { get; }
        string AxisUnitLabel { get; }
        string InputUnitLabel { get; }

        event PropertyChangedEventHandler PropertyChanged;
    }
}
