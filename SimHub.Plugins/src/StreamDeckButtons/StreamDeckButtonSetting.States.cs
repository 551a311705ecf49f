using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.GenericMHArgbDash.Widgets.Base;
using SimHub.Plugins.StreamDeckButtons.Actions;
using SimHub.Plugins.StreamDeckButtons.Models;

namespace SimHub.Plugins.StreamDeckButtons
{
    /// <summary>
    /// The states of a button: the first is the default state; each state owns its action and its
    /// face renderer, and the settings own the formula engine that labels and computed actions use.
    /// In JSON, States holds the default state and SecondaryStates the others, typed as the
    /// conditional states they are (plain JSON keeps no type), so a computed key keeps its conditions.
    /// </summary>
    public partial class StreamDeckButtonSetting
    {
        private ObservableCollection<StreamDeckButtonState> states;

        public StreamDeckButtonSetting()
        {
            States = new ObservableCollection<StreamDeckButtonState> { new StreamDeckButtonState() };
        }

        [JsonIgnore]
        public ObservableCollection<StreamDeckButtonState> States
        {
            get => states;
            set
            {
                if (states != null)
                {
                    states.CollectionChanged -= States_CollectionChanged;
                }
                states = value;
                states.CollectionChanged += States_CollectionChanged;
                foreach (var state in states)
                {
                    state.Owner = this;
                }
                OnPropertyChanged(nameof(States));
            }
        }

        [JsonProperty(nameof(States), ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private List<StreamDeckButtonState> StoredStates
        {
            get => States.Take(1).ToList();
            set => States = new ObservableCollection<StreamDeckButtonState>(value);
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            SecondaryStates = new ObservableCollection<StreamDeckButtonConditionalState>(States.Skip(1).Select(state =>
                state as StreamDeckButtonConditionalState ?? JsonConvert.DeserializeObject<StreamDeckButtonConditionalState>(JsonConvert.SerializeObject(state))));
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            foreach (var state in SecondaryStates ?? Enumerable.Empty<StreamDeckButtonConditionalState>())
            {
                States.Add(state);
            }
        }

        private void States_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null)
            {
                return;
            }
            foreach (StreamDeckButtonState state in e.NewItems)
            {
                state.Owner = this;
            }
        }

        public StateToggleMode StateToggleMode { get; set; }

        [JsonIgnore]
        public NCalcEngineBase NCalcEngineBase { get; } = new NCalcEngineBase();
    }

    public partial class StreamDeckButtonState
    {
        public StreamDeckButtonState()
        {
            StreamDeckAction = new StreamDeckAction(this);
        }

        [JsonIgnore]
        public StreamDeckButtonSetting Owner { get; internal set; }

        /// <summary>
        /// Every state but the settings' default state is conditional.
        /// </summary>
        [JsonIgnore]
        public bool IsConditional => Owner?.DefaultState != this;

        /// <summary>
        /// Override runs this state's own action; Default runs the default state's action.
        /// </summary>
        public Models.ActionMode ActionMode { get; set; }

        public StreamDeckAction StreamDeckAction { get; }

        [JsonIgnore]
        public ButtonRenderer ButtonRenderer { get; } = new ButtonRenderer();

        public void Start()
        {
            StreamDeckAction.Start();
        }

        public void Stop()
        {
            StreamDeckAction.Stop();
        }
    }
}
