/*
 * Maps an emulated keyboard key, displayed by the key's text description.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.KeyboardEmulation;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
   public class KeyboardEmulationMap : ButtonInputMap
   {
      public KeyboardEmulatorKey SimulatedKey { get; } = new KeyboardEmulatorKey();

      /// <summary>
      /// The key is created once and never replaced, so this single subscription forwards every
      /// TextDescription change as an InputName notification.
      /// </summary>
      public KeyboardEmulationMap()
      {
         (SimulatedKey as INotifyPropertyChanged).PropertyChanged += KeyboardEmulationMap_PropertyChanged;
      }

      private void KeyboardEmulationMap_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if(e.PropertyName == nameof(KeyboardEmulatorKey.TextDescription))
            RaisePropertyChanged(this, nameof(InputName));
      }

      [JsonIgnore]
      public override string InputName => SimulatedKey.TextDescription.ToString();
   }
}
