/*
 * Turns live leaderboard data into the name text of one opponent cell and decides whether that
 * cell is drawn with the player style or the opponent style. GetValue fetches the entry for this
 * cell, stores whether it is the player in IsPlayer, and returns the name in the form chosen by
 * NameStyle. The overridden FontWeight, FontStyle, FontSize and TextColor getters then read from
 * PlayerStyle or OpponentStyle. The setters whose changes can alter that choice raise change
 * notifications for those four names, so bound views pick up the right style. The leaderboard
 * settings are stored here and raise their own changes, while LeaderboardPosition also drives the
 * adorner text.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Enums;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.SubProperties.Shared;
using System;
using System.ComponentModel;
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    /// <summary>
    /// Base for leaderboard cells that show an opponent's name; the player row can be styled
    /// separately from opponents.
    /// </summary>
    public abstract class LeaderboardOpponentTextBase : StringTextBase, ILeaderboardItem
    {
        /// <summary>
        /// The names of the bound properties whose change is raised.
        /// </summary>
        private static class BindProp
        {
            /// <summary>
            /// Each nameof yields the constant's own identifier, so every string here equals a
            /// public property name, for example "IsPlayer". Bindings that listen for that name
            /// depend on the two staying the same.
            /// </summary>
            public const string DesignerText = nameof(DesignerText);
            public const string ExtraAdornerData = nameof(ExtraAdornerData);
            public const string IsPlayer = nameof(IsPlayer);
            public const string LeaderboardMode = nameof(LeaderboardMode);
            public const string LeaderboardPosition = nameof(LeaderboardPosition);
            public const string LeaderboardPositionRelativeToPlayer = nameof(LeaderboardPositionRelativeToPlayer);
            public const string LeaderboardPositionRelativeToPlayerOnTrack = nameof(LeaderboardPositionRelativeToPlayerOnTrack);
            public const string NameStyle = nameof(NameStyle);
            public const string NoDataText = nameof(NoDataText);
            public const string OpponentFontSize = nameof(OpponentFontSize);
            public const string OpponentFontStyle = nameof(OpponentFontStyle);
            public const string OpponentFontWeight = nameof(OpponentFontWeight);
            public const string OpponentStyle = nameof(OpponentStyle);
            public const string OpponentTextColor = nameof(OpponentTextColor);
            public const string PlayerFontSize = nameof(PlayerFontSize);
            public const string PlayerFontStyle = nameof(PlayerFontStyle);
            public const string PlayerFontWeight = nameof(PlayerFontWeight);
            public const string PlayerStyle = nameof(PlayerStyle);
            public const string PlayerStyleEnabled = nameof(PlayerStyleEnabled);
            public const string PlayerTextColor = nameof(PlayerTextColor);
        }

        /// <summary>
        /// Field defaults: the mode follows the user preference, names are shown in full, and the
        /// cell starts at leaderboard position 1.
        /// </summary>
        private LeaderBoardMode _leaderboardMode = LeaderBoardMode.UserPreference;
        private bool _isPlayer;
        private TextStyle _opponentStyle = new TextStyle();
        private TextStyle _playerStyle = new TextStyle();
        private NameMode _nameStyle = NameMode.Full;
        /// <summary>
        /// A newly constructed cell has the player style on; SetDesignerDefaults turns it off.
        /// </summary>
        private bool _playerStyleEnabled = true;
        private int _leaderboardPosition = 1;
        private bool _leaderboardPosRelativeToPlayer;
        private bool _leaderboardPositionRelativeToPlayerOnTrack;
        /// <summary>
        /// Starts as null until a value is assigned.
        /// </summary>
        private string _noDataText;
        /// <summary>
        /// Unlike the time variant, the base defaults are not called here; only the player style
        /// flag is reset.
        /// </summary>
        public override void SetDesignerDefaults()
        {
            // Going through the property rather than the field matters: when the value actually
            // changes, the four style notifications are raised.
            PlayerStyleEnabled = false;
        }

        [Category("Leaderboard")]
        public LeaderBoardMode LeaderboardMode
        {
            get => _leaderboardMode;
            set
            {
                // Same guard as the other setters, so reassigning the current value raises
                // nothing.
                if (_leaderboardMode == value)
                    return;
                _leaderboardMode = value;
                RaisePropertyChanged(BindProp.LeaderboardMode);
            }
        }

        /// <summary>
        /// The four style overrides below only have getters and are derived values. Any setter that
        /// can change their result must raise these names itself.
        /// </summary>
        [Browsable(false)]
        public override System.Windows.FontWeight FontWeight
        {
            // Player style applies only when enabled and the current entry is the player;
            // everything else uses the opponent style.
            get => PlayerStyleEnabled && IsPlayer ? PlayerStyle.FontWeight : OpponentStyle.FontWeight;
        }

        [Browsable(false)]
        public override System.Windows.FontStyle FontStyle
        {
            get => PlayerStyleEnabled && IsPlayer ? PlayerStyle.FontStyle : OpponentStyle.FontStyle;
        }

        [Browsable(false)]
        public override double FontSize
        {
            get => PlayerStyleEnabled && IsPlayer ? PlayerStyle.FontSize : OpponentStyle.FontSize;
        }

        [Browsable(false)]
        public override System.Windows.Media.Color TextColor
        {
            get => PlayerStyleEnabled && IsPlayer ? PlayerStyle.TextColor : OpponentStyle.TextColor;
        }

        [Category("Text")]
        public bool PlayerStyleEnabled
        {
            // Toggling this flag changes which style object the four getters read, so all four are
            // announced along with the flag.
            get => _playerStyleEnabled;
            set
            {
                if (_playerStyleEnabled == value)
                    return;
                _playerStyleEnabled = value;
                RaisePropertyChanged(nameof(FontWeight));
                RaisePropertyChanged(nameof(FontStyle));
                RaisePropertyChanged(nameof(FontSize));
                RaisePropertyChanged(nameof(TextColor));
                RaisePropertyChanged(BindProp.PlayerStyleEnabled);
            }
        }

        [Browsable(false)]
        public TextStyle OpponentStyle
        {
            get => _opponentStyle; set
            {
                // Replacing the whole style can change every field at once. Both the computed
                // names and each OpponentX wrapper name are raised, so views bound to either kind
                // refresh.
                if (Equals(_opponentStyle, value))
                    return;
                _opponentStyle = value;
                RaisePropertyChanged(nameof(FontWeight));
                RaisePropertyChanged(nameof(FontStyle));
                RaisePropertyChanged(nameof(FontSize));
                RaisePropertyChanged(nameof(TextColor));
                RaisePropertyChanged(BindProp.OpponentFontWeight);
                RaisePropertyChanged(BindProp.OpponentFontStyle);
                RaisePropertyChanged(BindProp.OpponentFontSize);
                RaisePropertyChanged(BindProp.OpponentTextColor);
                RaisePropertyChanged(BindProp.OpponentStyle);
            }
        }

        [Browsable(false)]
        public TextStyle PlayerStyle
        {
            get => _playerStyle; set
            {
                if (Equals(_playerStyle, value))
                    return;
                // Mirror of OpponentStyle: a new instance can differ in all four fields, so every
                // computed and PlayerX wrapper name is announced.
                _playerStyle = value;

                RaisePropertyChanged(nameof(FontWeight));
                RaisePropertyChanged(nameof(FontStyle));
                RaisePropertyChanged(nameof(FontSize));
                RaisePropertyChanged(nameof(TextColor));

                RaisePropertyChanged(BindProp.PlayerFontWeight);
                RaisePropertyChanged(BindProp.PlayerFontStyle);
                RaisePropertyChanged(BindProp.PlayerFontSize);
                RaisePropertyChanged(BindProp.PlayerTextColor);
                RaisePropertyChanged(BindProp.PlayerStyle);
            }
        }

        [Category("Text")]
        [Browsable(false)]
        public bool IsPlayer
        {
            // GetValue assigns this on every read, and the guard keeps notifications to actual
            // flips. For example, reading the player's row twice in a row raises the five
            // notifications once.
            get => _isPlayer; set
            {
                if (_isPlayer == value)
                    return;
                _isPlayer = value;
                RaisePropertyChanged(nameof(FontWeight));
                RaisePropertyChanged(nameof(FontStyle));
                RaisePropertyChanged(nameof(FontSize));
                RaisePropertyChanged(nameof(TextColor));
                RaisePropertyChanged(BindProp.IsPlayer);
            }
        }

        [Category("Text"), NoBinding]
        public NameMode NameStyle
        {
            get => _nameStyle; set
            {
                if (_nameStyle == value)
                    return;
                // Only the designer text changes with the mode; live text is chosen again at the
                // next GetValue call.
                _nameStyle = value;
                // The designer preview text depends on the name mode, so it is refreshed with it.
                RaisePropertyChanged(BindProp.DesignerText);
                RaisePropertyChanged(BindProp.NameStyle);
            }
        }

        [Category("Text")]
        public System.Windows.FontWeight PlayerFontWeight
        {
            get => PlayerStyle.FontWeight;
            set
            {
                // Writes into the existing PlayerStyle instance instead of replacing it, so the
                // PlayerStyle setter does not run. Only FontWeight and PlayerFontWeight are
                // raised, and FontWeight is raised even when the opponent style is in effect and
                // its value stays the same.
                if (PlayerFontWeight == value) return;
                PlayerStyle.FontWeight = value;
                RaisePropertyChanged(nameof(FontWeight));
                RaisePropertyChanged(BindProp.PlayerFontWeight);
            }
        }

        [Category("Text")]
        public System.Windows.FontStyle PlayerFontStyle
        {
            get => PlayerStyle.FontStyle;
            set
            {
                // Same in-place update as PlayerFontWeight, affecting only the FontStyle pair.
                if (PlayerFontStyle == value) return;
                PlayerStyle.FontStyle = value;
                RaisePropertyChanged(nameof(FontStyle));
                RaisePropertyChanged(BindProp.PlayerFontStyle);
            }
        }

        [Category("Text")]
        public double PlayerFontSize
        {
            get => PlayerStyle.FontSize;
            set
            {
                // Same in-place update; the guard is a plain double equality test on the stored
                // size.
                if (PlayerFontSize == value) return;
                PlayerStyle.FontSize = value;
                RaisePropertyChanged(nameof(FontSize));
                RaisePropertyChanged(BindProp.PlayerFontSize);
            }
        }

        [Category("Text")]
        public System.Windows.Media.Color PlayerTextColor
        {
            get => PlayerStyle.TextColor;
            set
            {
                // Colors are compared with the static Color.Equals rather than ==, and only
                // TextColor and PlayerTextColor are announced.
                if (System.Windows.Media.Color.Equals(PlayerTextColor, value)) return;
                PlayerStyle.TextColor = value;
                RaisePropertyChanged(nameof(TextColor));
                RaisePropertyChanged(BindProp.PlayerTextColor);
            }
        }

        [Category("Text")]
        public System.Windows.FontWeight OpponentFontWeight
        {
            get => OpponentStyle.FontWeight;
            set
            {
                // Opponent counterpart of PlayerFontWeight: it changes OpponentStyle in place and
                // does not raise OpponentStyle.
                if (OpponentFontWeight == value) return;
                OpponentStyle.FontWeight = value;
                RaisePropertyChanged(nameof(FontWeight));
                RaisePropertyChanged(BindProp.OpponentFontWeight);
            }
        }

        [Category("Text")]
        public System.Windows.FontStyle OpponentFontStyle
        {
            get => OpponentStyle.FontStyle;
            set
            {
                // In-place update of the opponent font style; only the FontStyle pair is raised.
                if (OpponentFontStyle == value) return;
                OpponentStyle.FontStyle = value;
                RaisePropertyChanged(nameof(FontStyle));
                RaisePropertyChanged(BindProp.OpponentFontStyle);
            }
        }

        [Category("Text")]
        public double OpponentFontSize
        {
            get => OpponentStyle.FontSize;
            set
            {
                // In-place update of the opponent font size; only the FontSize pair is raised.
                if (OpponentFontSize == value) return;
                OpponentStyle.FontSize = value;
                RaisePropertyChanged(nameof(FontSize));
                RaisePropertyChanged(BindProp.OpponentFontSize);
            }
        }

        [Category("Text")]
        public System.Windows.Media.Color OpponentTextColor
        {
            get => OpponentStyle.TextColor;
            set
            {
                // Opponent text color is compared with Color.Equals; only the TextColor pair is
                // raised.
                if (System.Windows.Media.Color.Equals(OpponentTextColor, value)) return;
                OpponentStyle.TextColor = value;
                RaisePropertyChanged(nameof(TextColor));
                RaisePropertyChanged(BindProp.OpponentTextColor);
            }
        }

        /// <summary>
        /// Not serialized; it is recomputed from NameStyle, whose setter raises this name.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore, Browsable(false)]
        public override string DesignerText
        {
            // Placeholder shown in the designer with no live data; a short value for initials so
            // the layout matches the real width.
            get => NameStyle == NameMode.Initials ? "ABC" : "Lorem Ipsum";
        }

        [Browsable(false), Newtonsoft.Json.JsonIgnore]
        public override string Category
        {
            // A fixed value, not serialized and hidden from the property grid.
            get => "Leaderboard";
        }

        public override string GetValue(StatusDataBase newdata)
        {
            // GetValue passes the whole item, including its leaderboard settings, to GetOpponent.
            // Every use below tolerates a null result. Example: with NameStyle set to Initials and
            // the player's entry returned, IsPlayer becomes true and the entry's Initials are
            // returned.
            var opponent = this.GetOpponent(newdata);
            // IsPlayer is updated on every read, so the row style follows whichever entry this
            // cell currently shows; no opponent means opponent styling.
            IsPlayer = opponent?.IsPlayer == true;
            // A null opponent yields null for any mode; an unknown mode falls back to the full
            // name.
            return NameStyle switch
            {
                NameMode.Full => opponent?.Name,
                NameMode.Initials => opponent?.Initials,
                NameMode.ShortName => opponent?.ShortName,
                _ => opponent?.Name,
            };
        }

        [Category("Leaderboard")]
        public bool LeaderboardPositionRelativeToPlayerOnTrack
        {
            get => _leaderboardPositionRelativeToPlayerOnTrack;
            set
            {
                // This class only stores the flag and raises its change; the rest of this class
                // does not read it.
                if (_leaderboardPositionRelativeToPlayerOnTrack == value) return;
                _leaderboardPositionRelativeToPlayerOnTrack = value;
                RaisePropertyChanged(BindProp.LeaderboardPositionRelativeToPlayerOnTrack);
            }
        }

        [Category("Leaderboard")]
        [WebIgnore]
        public int LeaderboardPosition
        {
            get => _leaderboardPosition; set
            {
                // Values are not range-checked, so zero or negative positions are stored as given.
                if (_leaderboardPosition == value) return;
                _leaderboardPosition = value;
                RaisePropertyChanged(BindProp.ExtraAdornerData);
                // ExtraAdornerData is derived from the position, so it is announced first.
                // Example: changing from 1 to 3 makes the adorner read "3".
                RaisePropertyChanged(BindProp.LeaderboardPosition);
            }
        }

        [Browsable(false), Newtonsoft.Json.JsonIgnore, WebIgnore]
        public override string ExtraAdornerData => LeaderboardPosition.ToString();

        [Category("Leaderboard")]
        public bool LeaderboardPositionRelativeToPlayer
        {
            get => _leaderboardPosRelativeToPlayer;
            set
            {
                // Stored and announced like the on-track flag; nothing else in this class reads
                // it.
                if (_leaderboardPosRelativeToPlayer == value) return;
                _leaderboardPosRelativeToPlayer = value;
                RaisePropertyChanged(BindProp.LeaderboardPositionRelativeToPlayer);
            }
        }

        [Category("Display")]
        public override string NoDataText
        {
            get => _noDataText;
            set
            {
                // Ordinal comparison, so any character difference raises the change.
                if (string.Equals(_noDataText, value, StringComparison.Ordinal)) return;
                // string.Equals treats two nulls as equal, so assigning null to the null default
                // raises nothing.
                _noDataText = value;
                RaisePropertyChanged(BindProp.NoDataText);
            }
        }
    }
}
