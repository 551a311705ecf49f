/*
 * Effect exposing its SimpleRangeEffectSettings read-only, with property change notification.
 */
using SimHub.Plugins.Motion.Effects.Base.Settings;
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Effects.Base;

public interface ISimpleRangeEffect : INotifyPropertyChanged
{
    SimpleRangeEffectSettings SimpleRangeEffectSettings { get; }
}
