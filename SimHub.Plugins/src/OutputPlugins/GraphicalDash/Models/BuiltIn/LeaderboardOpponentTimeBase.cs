/*
 * Base for leaderboard dash text elements that show a time taken from an opponent rather than from
 * the player. Subclasses supply GetOpponnentTime, and UpdateData turns its result into Text: a
 * formatted time, NoDataText, EmptyTimeText or an error string. The element keeps two TextStyle
 * objects, one for opponents and one for the player. The effective FontWeight, FontStyle, FontSize
 * and TextColor read from the player style only when both IsPlayer and PlayerStyleEnabled are
 * true. Each setter returns early on an unchanged value; otherwise it raises notifications for its
 * own binding name and for every effective property it can alter, so bound visuals refresh.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Enums;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.SubProperties.Shared;
using System;
using System.ComponentModel;
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public abstract class LeaderboardOpponentTimeBase : TimeTextBase, ILeaderboardItem
    {

        private LeaderBoardMode _leaderboardMode = LeaderBoardMode.AheadAndBehind;
        /// <summary>
        /// True when this element currently shows the player's own row; together with
        /// PlayerStyleEnabled it selects which TextStyle the effective font properties read.
        /// </summary>
        private bool _isPlayer;
        /// <summary>
        /// Both styles are mutable objects; the Player* and Opponent* properties below edit them in
        /// place rather than replacing them.
        /// </summary>
        private TextStyle _opponentStyle = new TextStyle();
        private TextStyle _playerStyle = new TextStyle();
        private NameMode _nameStyle = NameMode.Full;
        /// <summary>
        /// The field default is true; SetDesignerDefaults switches it off.
        /// </summary>
        private bool _playerStyleEnabled = true;
        /// <summary>
        /// Starts at 1; ExtraAdornerData is derived from this value.
        /// </summary>
        private int _leaderboardPosition = 1;
        private bool _leaderboardPosRelativeToPlayer;
        private bool _leaderboardPositionRelativeToPlayerOnTrack;
        private string _noDataText;

        /// <summary>
        /// Returns the opponent's time from the latest status data. UpdateData shows NoDataText
        /// when this returns null and EmptyTimeText when it returns zero or a negative time.
        /// </summary>
        public abstract TimeSpan? GetOpponnentTime(StatusDataBase newdata);

        public override void SetDesignerDefaults()
        {
            base.SetDesignerDefaults();
            // With this off, a player row uses the opponent style and looks like the other rows
            // until the option is enabled.
            PlayerStyleEnabled = false;
        }

        [Category("Leaderboard")]
        public LeaderBoardMode LeaderboardMode
        {
            get => _leaderboardMode;
            set
            {
                if (_leaderboardMode == value)
                    return;
                _leaderboardMode = value;
                RaisePropertyChanged(BindProp.LeaderboardMode);
            }
        }

        /// <summary>
        /// UpdateData in this class never calls this; it reads GetOpponnentTime, so this only
        /// satisfies the abstract base member.
        /// </summary>
        public override TimeSpan GetTime(StatusDataBase newdata)
        {
            return TimeSpan.Zero; // we are using opponent time
        }

        [Browsable(false)]
        public override System.Windows.FontWeight FontWeight
        {
            // Example: IsPlayer true with PlayerStyleEnabled false still yields
            // OpponentStyle.FontWeight; both must be true to use PlayerStyle. The other three
            // effective properties follow the same rule.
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

        [Browsable(false)]
        public TextStyle OpponentStyle
        {
            get => _opponentStyle; set
            {
                // When a different style object is assigned, the four effective properties and the
                // per-field bindings are all re-raised, because any of them may now read
                // differently.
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
            get => _isPlayer; set
            {
                // Flipping this can switch the source style, so all four effective properties are
                // re-raised even though neither style changed.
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
                _nameStyle = value;
                RaisePropertyChanged(BindProp.NameStyle);
            }
        }

        [Category("Text")]
        public bool PlayerStyleEnabled
        {
            get => _playerStyleEnabled;
            set
            {
                if (_playerStyleEnabled == value)
                    return;
                // Like IsPlayer, this toggles which style the effective properties read, so all
                // four are re-raised.
                _playerStyleEnabled = value;
                RaisePropertyChanged(nameof(FontWeight));
                RaisePropertyChanged(nameof(FontStyle));
                RaisePropertyChanged(nameof(FontSize));
                RaisePropertyChanged(nameof(TextColor));
                RaisePropertyChanged(BindProp.PlayerStyleEnabled);
            }
        }

        [Category("Text")]
        public System.Windows.FontWeight PlayerFontWeight
        {
            get => PlayerStyle.FontWeight;
            set
            {
                // These setters write into the existing PlayerStyle object, so the PlayerStyle
                // setter never runs; only FontWeight and this binding are re-raised.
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
                // Color is a struct, so this compares channel values rather than references.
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
                // Mirrors the player setters but writes into OpponentStyle.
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
                if (System.Windows.Media.Color.Equals(OpponentTextColor, value)) return;
                OpponentStyle.TextColor = value;
                RaisePropertyChanged(nameof(TextColor));
                RaisePropertyChanged(BindProp.OpponentTextColor);
            }
        }

        [Browsable(false)]
        public override string ComponentTypeName { get; }

        [Browsable(false), Newtonsoft.Json.JsonIgnore]
        public override string Category
        {
            // Fixed value, computed rather than stored, and excluded from JSON.
            get => "Leaderboard";
        }

        [Category("Leaderboard")]
        [WebIgnore]
        public int LeaderboardPosition
        {
            get => _leaderboardPosition; set
            {
                if (_leaderboardPosition == value) return;
                _leaderboardPosition = value;
                // ExtraAdornerData is derived from this position, so its notification must go out
                // too.
                RaisePropertyChanged(BindProp.ExtraAdornerData);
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
                if (_leaderboardPosRelativeToPlayer == value) return;
                _leaderboardPosRelativeToPlayer = value;
                RaisePropertyChanged(BindProp.LeaderboardPositionRelativeToPlayer);
            }
        }

        [Category("Leaderboard")]
        public bool LeaderboardPositionRelativeToPlayerOnTrack
        {
            get => _leaderboardPositionRelativeToPlayerOnTrack;
            set
            {
                if (_leaderboardPositionRelativeToPlayerOnTrack == value) return;
                _leaderboardPositionRelativeToPlayerOnTrack = value;
                RaisePropertyChanged(BindProp.LeaderboardPositionRelativeToPlayerOnTrack);
            }
        }

        [Category("Display")]
        public string NoDataText
        {
            get => _noDataText; set
            {
                // Ordinal comparison, so strings that differ only in case count as a change.
                if (string.Equals(_noDataText, value, StringComparison.Ordinal)) return;
                _noDataText = value;
                RaisePropertyChanged(BindProp.NoDataText);
            }
        }

        public override void UpdateData(GameData data, Action<IBindable> postAction)
        {

            string newText = "0";
            try
            {
                GetOpponnentTime(data.NewData);
                // If this call throws, or formatting below fails, the catch block shows "Format
                // error" instead.
                TimeSpan? opponentTime = GetOpponnentTime(data.NewData);
                // A game that is not running always gives NoDataText, and so does a running game
                // with data but a null time. A running game with NewData null fails both tests and
                // falls through to EmptyTimeText, provided the call above did not throw.
                if (!data.GameRunning || (data.GameRunning && data.NewData != null && opponentTime == null))
                {
                    newText = NoDataText;
                }
                else
                {
                    // Only strictly positive times are formatted; TimeSpan.Zero or a negative time
                    // shows EmptyTimeText.
                    if (data.GameRunning && data.NewData != null && opponentTime != null && opponentTime > TimeSpan.Zero)
                    {
                        // An invalid custom TimeFormat makes TimeSpan.ToString throw
                        // FormatException, which the catch below turns into "Format error".
                        newText = opponentTime.Value.ToString(TimeFormat);
                    }
                    else
                    {
                        newText = EmptyTimeText;
                    }
                }
            }
            catch
            {
                newText = "Format error";
            }

            // Text is assigned only when the string changed, so an unchanged time causes no write.
            if (Text != newText)
            {
                Text = newText;
            }

            // Runs on every update, whether or not Text changed.
            UpdateMonoSpaced();
        }
    }
}
