/*
 * A button mapping keyed by a zero-based ButtonId and displayed one-based, with an optional FN
 * prefix.
 */
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using SimHub.Plugins.KeyboardEmulation;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
   public class ButtonMap : ButtonInputMap
   {
      int _ButtonId;
      public int ButtonId
      {
         get => _ButtonId;
         set
         {
            if (_ButtonId == value)
               return;
            _ButtonId = value;
            RaisePropertyChanged(this, nameof(InputName));
            RaisePropertyChanged(this, nameof(ButtonId));
         }
      }

      /// <summary>
      /// ButtonId 0 shows as "1". With an FNCombo whose int value is 2, it shows as "FN2+1".
      /// </summary>
      [JsonIgnore]
      public override string InputName => (FNCombo != FNKey.None ? $"FN{(int)FNCombo}+" : string.Empty) + (ButtonId + 1).ToString();
   }
}
