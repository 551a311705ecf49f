/*
 * Defines a text screen: its ordered modules, blink frequency, game restriction, running and idle
 * flags, and an obsolete announce list. Each setter returns early when the value is unchanged, so
 * property-change notifications fire only on real changes. Description combines the flags, name
 * and allowed games into one aligned label.
 */
using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using SerialDash;

namespace SimHub.Plugins.OutputPlugins.Dash
{
    public class TextScreen : DisplayBase, IBlinkableDisplay, IAnnouncableDisplay
    {
        public void Init()
        {
            //Nothing to do 
        }

        private int _ScreenVersion;     public int ScreenVersion    { get => _ScreenVersion;    set { if (_ScreenVersion == value)  return; _ScreenVersion = value; RaisePropertyChanged(nameof(ScreenVersion)); }}
        /// <summary>
        /// JsonIgnore keeps this runtime flag out of the serialized screen.
        /// </summary>
        private bool _IsActive;         [JsonIgnore] public bool IsActive        { get => _IsActive;         set { if (_IsActive == value)       return; _IsActive = value; RaisePropertyChanged(nameof(IsActive)); }}

        private ObservableCollection<ScreenModule> _Modules = new ObservableCollection<ScreenModule>();
        public ObservableCollection<ScreenModule> Modules
        {
            get => _Modules;
            set
            {
                // ObservableCollection does not override Equals, so this compares references:
                // reassigning the same collection raises nothing, while a different collection
                // with equal contents still raises a notification.
                if (Equals(_Modules, value)) return;
                _Modules = value;
                RaisePropertyChanged(nameof(Modules));
            }
        }

        /// <summary>
        /// Starts with an empty game list instead of null; Description and IsAllowed still fall
        /// back to an empty list if null is assigned later.
        /// </summary>
        public TextScreen() : base()
        {
            GameRestriction = new SupportedGameList();
        }

        [JsonIgnore]
        public string Description
        {
            get
            {
                string games = (GameRestriction ?? new SupportedGameList()).Description;
                if (games.Length > 0)
                {
                    games = " (" + games + ")";
                }
                // Blank padding keeps both tags the same width whatever the flags are. For
                // example, a running-only screen "Main" with games "GT" gives "[GAME RUNNING][
                // ] Main (GT)".
                return $"[{(GameRunningScreen ? "GAME RUNNING" : "            ")}][{(GameNotRunningScreen ? "IDLE" : "    ")}] {ScreenName}{games}";
            }
        }

        /// <summary>
        /// This also raises a change for Description, because that label is built from the game
        /// restriction.
        /// </summary>
        private SupportedGameList _GameRestriction; public SupportedGameList GameRestriction { get => _GameRestriction; set { if (Equals(_GameRestriction, value)) return; _GameRestriction = value; RaisePropertyChanged(nameof(Description)); RaisePropertyChanged(nameof(GameRestriction)); } }
        public bool IsAllowed(string gameName) => (GameRestriction ?? new SupportedGameList()).IsAllowed(gameName);
        
        private ObservableCollection<ScreenAnnouncePart> _ScrenAnnounce;                    [Obsolete] public ObservableCollection<ScreenAnnouncePart> ScrenAnnounce           { get => _ScrenAnnounce;        set { if (Equals(_ScrenAnnounce, value)) return; _ScrenAnnounce = value; RaisePropertyChanged(nameof(ScrenAnnounce)); } }
        /// <summary>
        /// Zero or less means no blinking; a positive value becomes ScreenBlinker.BlinkTime in the
        /// display manager.
        /// </summary>
        private int _BlinkFrequency;                                                        public int                              BlinkFrequency          { get => _BlinkFrequency;       set { if (_BlinkFrequency == value) return; _BlinkFrequency = value; RaisePropertyChanged(nameof(BlinkFrequency)); } }
    }

    public class ScreenAnnouncePart
    {
        public string AnnounceText { get; set; }
    }
}
