/*
 * Effect settings exposing acceleration filter settings, with property change notification.
 */
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Contracts;

public interface IAccelerationEffectSettings : INotifyPropertyChanged
{
    AccelerationFilterSettings AccelerationFilter { get; }
}
