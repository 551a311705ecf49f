/*
 * Holds a fixed minimum and maximum frequency plus a flag for whether a frequency applies;
 * `EffectsContainerBase.HardwareFrequencyRange` returns one from the output manager. The class
 * itself never calls `OnPropertyChanged`.
 */
using System.ComponentModel;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
  public class FrequencyRange : INotifyPropertyChanged
  {
    public FrequencyRange(int minimum, int maximum, bool hasFrequency = true)
    {
      this.Minimum = minimum;
      this.Maximum = maximum;
      this.HasFrequency = hasFrequency;
    }

    public int Minimum { get; }

    public int Maximum { get; }

    public bool HasFrequency { get; }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
      // The handler is copied to a local before the null check, so an unsubscribe between the
      // check and the call cannot leave a null delegate to invoke.
      PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
      if (propertyChanged == null)
        return;
      propertyChanged(this, eventArgs);
    }
  }
}
