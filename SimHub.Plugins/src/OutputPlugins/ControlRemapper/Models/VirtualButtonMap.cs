/*
 * A button mapping for virtual buttons whose display name is a single space.
 */
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.KeyboardEmulation;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
   public class VirtualButtonMap : ButtonInputMap
   {
      [JsonIgnore]
      public override string InputName => " ".ToString();
   }
}
