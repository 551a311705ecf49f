using System.Linq;
using SimHub.Plugins.StreamDeckButtons.Models;

namespace SimHub.Plugins.StreamDeckButtons
{
    public partial class StreamDeckButtonHost
    {
        /// <summary>
        /// Toggled by press: the state that the last key-down moved to, else the default state.
        /// Computed: the last conditional state whose formula is on, else the default state.
        /// </summary>
        private StreamDeckButtonState GetActiveState()
        {
            var settings = ButtonSettings;
            if (settings.StateToggleMode == StateToggleMode.Computed)
            {
                return settings.States.OfType<StreamDeckButtonConditionalState>()
                    .LastOrDefault(s => s.IsConditional && settings.NCalcEngineBase.ParseValueOrDefault(s.IsEnabledExpression, 0) != 0)
                    ?? settings.DefaultState;
            }

            return lastActiveState != null && settings.States.Contains(lastActiveState) ? lastActiveState : settings.DefaultState;
        }
    }
}
