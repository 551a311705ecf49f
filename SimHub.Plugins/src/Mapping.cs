using System.ComponentModel;
using Newtonsoft.Json;

namespace SimHub.Plugins
{
    /// <summary>
    /// Mapping class.
    /// </summary>
    [System.Serializable]
    public class Mapping : INotifyPropertyChanged
    {
        private SupportedGameList _gameRestriction;
        private string _Target;
        private string _Trigger;

        /// <summary>Initializes a new instance of the <see cref="Mapping"/> class.</summary>
        public Mapping()
        {
            // Starts with an empty list, but the setter accepts null. IsAllowed and ToString
            // therefore guard against a null restriction.
            GameRestriction = new SupportedGameList();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        [field: System.NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the game restriction.
        /// </summary>
        public SupportedGameList GameRestriction
        {
            get { return _gameRestriction; }
            set
            {
                // Uses SupportedGameList equality, so assigning an equal list raises no event.
                if (Equals(_gameRestriction, value))
                    return;
                _gameRestriction = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GameRestriction)));
            }
        }

        /// <summary>
        /// Determines whether the specified game name is allowed.
        /// </summary>
        /// <param name="gameName">Name of the game.</param>
        /// <returns><c>true</c> if the specified game name is allowed; otherwise, <c>false</c>.</returns>
        public bool IsAllowed(string gameName)
        {
            return (GameRestriction??new SupportedGameList()).IsAllowed(gameName);
        }

        /// <summary>
        /// Gets or sets the target.
        /// </summary>
        public virtual string Target
        {
            get { return _Target; }
            set
            {
                if (string.Equals(_Target, value))
                    return;
                _Target = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Target)));
            }
        }

        /// <summary>
        /// Gets or sets the trigger.
        /// </summary>
        public virtual string Trigger
        {
            get { return _Trigger; }
            set
            {
                if (string.Equals(_Trigger, value))
                    return;
                _Trigger = value;
                // TriggerPlugin and TriggerAction are computed from Trigger, so bindings to them
                // are notified too.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TriggerPlugin)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TriggerAction)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Trigger)));
            }
        }

        /// <summary>
        /// Gets the trigger plugin.
        /// </summary>
        [JsonIgnore]
        public string TriggerPlugin
        {
            // Text before the first '.', e.g. "Foo.Bar.Baz" gives "Foo". Returns null for a null
            // Trigger. A Trigger without '.' gives an empty string.
            get { return Trigger?.Substring(0, System.Math.Max(0, Trigger.IndexOf('.'))); }
        }

        /// <summary>
        /// Gets the trigger action.
        /// </summary>
        [JsonIgnore]
        public string TriggerAction
        {
            // Text after the first '.', e.g. "Foo.Bar.Baz" gives "Bar.Baz". Without a '.', IndexOf
            // returns -1, so the whole Trigger is returned.
            get { return Trigger?.Substring(Trigger.IndexOf('.') +1); }
        }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // An empty description adds no suffix. Otherwise the result looks like "When [A.B]
            // then [C] (desc)".
            var description = (GameRestriction??new SupportedGameList()).Description;
            if (description.Length > 0)
                description = " (" + description + ")";
            return $"When [{Trigger}] then [{Target}]{description}";
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="eventArgs">The event arguments.</param>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }
}
