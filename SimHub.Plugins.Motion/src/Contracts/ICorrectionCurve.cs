/*
 * Exposes a read-only CorrectionCurve together with property change notification.
 */
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Contracts;

public interface ICorrectionCurve : INotifyPropertyChanged
{
    CorrectionCurve CorrectionCurve { get; }
}
