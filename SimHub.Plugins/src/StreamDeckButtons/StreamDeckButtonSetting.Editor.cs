// Written for SimHub.Plugins: the key model members the button editors use (the state being edited, adding a
// state, the button's own settings, a state's title, the template an instance follows); no file declared them.
using Newtonsoft.Json;
using SimHub.Plugins.SettingsBuilderModule;

namespace SimHub.Plugins.StreamDeckButtons
{
    public partial class StreamDeckButtonSetting
    {
        private StreamDeckButtonState selectedState;

        /// <summary>
        /// The state shown in the editor; the default state until another is picked.
        /// </summary>
        [JsonIgnore]
        public StreamDeckButtonState SelectedState
        {
            get => selectedState ?? DefaultState;
            set
            {
                if (Equals(selectedState, value)) return;
                selectedState = value;
                OnPropertyChanged(nameof(SelectedState));
            }
        }

        /// <summary>
        /// The button's own settings, edited in the settings dialog.
        /// </summary>
        public SettingsBuilder SettingsBuilder { get; set; } = new SettingsBuilder();

        /// <summary>
        /// Adds a conditional state after the others and selects it.
        /// </summary>
        public void AddNewState()
        {
            var state = new StreamDeckButtonConditionalState();
            States.Add(state);
            SelectedState = state;
        }
    }

    public partial class StreamDeckButtonState
    {
        public string StateTitle { get; set; }

        /// <summary>
        /// The title, else "Default" for the default state and "State n" (its place in the list) for the others.
        /// </summary>
        [JsonIgnore]
        public string DisplayStateTitle => !string.IsNullOrEmpty(StateTitle) ? StateTitle
            : IsConditional ? "State " + (Owner?.States.IndexOf(this) ?? 0) : "Default";
    }
}
