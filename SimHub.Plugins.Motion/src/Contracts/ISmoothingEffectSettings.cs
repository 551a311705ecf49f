/*
 * Effect settings with a settable Smoothing value and property change notification.
 */
using SimHub.Plugins.Motion.Effects.Base.Settings;
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Contracts
{
    public interface ISmoothingEffectSettings : INotifyPropertyChanged, IMotionEffectSettings
    {
        double Smoothing { get; set; }
    }
}
