/*
 * Base for leaderboard text items that show one number for an opponent row. Each update looks up
 * the row's opponent, takes the value from GetValue and formats it with a sign prefix, the before
 * and after text and Format. It falls back to NoDataText when there is no game data or no
 * opponent, and to EmptyValueText when the value is null or NaN. Font weight, style, size and text
 * color are not stored directly: each getter reads PlayerStyle or OpponentStyle depending on
 * IsPlayer and PlayerStyleEnabled. For that reason, every setter that touches either style or
 * those flags also raises change notifications for the effective properties.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using System.ComponentModel;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Enums;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.SubProperties.Shared;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    /// <summary>
    /// Displays a value relative to the leaderboard.
    /// </summary>
    public abstract class LeaderboardOpponentDoubleBase : DoubleTextBase, ILeaderboardItem
    {
        public LeaderboardOpponentDoubleBase()
        {
            // Empty text by default, so a row without an opponent or game data renders blank.
            NoDataText = "";
        }

        public override void SetDesignerDefaults()
        {
            // New items from the designer turn off the separate player style, so the player
            // renders like every opponent until it is enabled.
            PlayerStyleEnabled = false;
        }

        private bool _leaderboardPositionRelativeToPlayerOnTrack;
        [Category("Leaderboard")]
        public bool LeaderboardPositionRelativeToPlayerOnTrack
        {
            get => _leaderboardPositionRelativeToPlayerOnTrack;
            set
            {
                if (_leaderboardPositionRelativeToPlayerOnTrack == value) return;
                _leaderboardPositionRelativeToPlayerOnTrack = value;
                OnPropertyChanged(nameof(LeaderboardPositionRelativeToPlayerOnTrack));
            }
        }

        private LeaderBoardMode _leaderboardMode;
        [Category("Leaderboard")]
        public LeaderBoardMode LeaderboardMode
        {
            get => _leaderboardMode;
            set
            {
                if (_leaderboardMode == value) return;
                _leaderboardMode = value;
                OnPropertyChanged(nameof(LeaderboardMode));
            }
        }

        /// <summary>
        /// This will allow you to pick two different styles for the player vs rest of container.
        /// As an example, you could have the rest of the container be using a different font
        /// and color without needing a new container.
        /// </summary>
        private bool _playerStyleEnabled = true;
        [Category("Text")]
        public bool PlayerStyleEnabled
        {
            get => _playerStyleEnabled;
            set
            {
                if (_playerStyleEnabled == value) return;
                _playerStyleEnabled = value;
                // Flipping this changes which style the four effective getters read, so each is
                // announced even though no stored font value changed.
                OnPropertyChanged(nameof(FontWeight));
                OnPropertyChanged(nameof(FontStyle));
                OnPropertyChanged(nameof(FontSize));
                OnPropertyChanged(nameof(TextColor));
                OnPropertyChanged(nameof(PlayerStyleEnabled));
            }
        }

        /// <summary>
        /// This is shared across the player and opponents
        /// </summary>
        [Browsable(false)]
        public override FontWeight FontWeight
        {
            get
            {
                // The player style applies only when both the flag and IsPlayer are true;
                // otherwise the opponent style is used, including for the player when the flag is
                // off.
                return PlayerStyleEnabled && IsPlayer ? PlayerStyle.FontWeight : OpponentStyle.FontWeight;
            }
        }
        [Browsable(false)]
        public override FontStyle FontStyle
        {
            get
            {
                return PlayerStyleEnabled && IsPlayer ? PlayerStyle.FontStyle : OpponentStyle.FontStyle;
            }
        }
        [Browsable(false)]
        public override double FontSize
        {
            get
            {
                return PlayerStyleEnabled && IsPlayer ? PlayerStyle.FontSize : OpponentStyle.FontSize;
            }
        }
        [Browsable(false)]
        public override Color TextColor
        {
            get
            {
                return PlayerStyleEnabled && IsPlayer ? PlayerStyle.TextColor : OpponentStyle.TextColor;
            }
        }

        /// <summary>
        /// Both styles start as separate TextStyle instances; the Player* and Opponent* properties
        /// below change these instances in place rather than replacing them.
        /// </summary>
        private TextStyle _opponentStyle = new TextStyle();
        [Browsable(false)]
        public TextStyle OpponentStyle
        {
            get => _opponentStyle;
            set
            {
                if (Equals(_opponentStyle, value)) return;
                _opponentStyle = value;
                // Replacing the whole style changes every effective and opponent-specific value at
                // once, so all of them are announced.
                OnPropertyChanged(nameof(FontWeight));
                OnPropertyChanged(nameof(FontStyle));
                OnPropertyChanged(nameof(FontSize));
                OnPropertyChanged(nameof(TextColor));
                OnPropertyChanged(nameof(OpponentFontWeight));
                OnPropertyChanged(nameof(OpponentFontStyle));
                OnPropertyChanged(nameof(OpponentFontSize));
                OnPropertyChanged(nameof(OpponentTextColor));
                OnPropertyChanged(nameof(OpponentStyle));
            }
        }

        private TextStyle _playerStyle = new TextStyle();
        [Browsable(false)]
        public TextStyle PlayerStyle
        {
            get => _playerStyle;
            set
            {
                if (Equals(_playerStyle, value)) return;
                _playerStyle = value;
                OnPropertyChanged(nameof(FontWeight));
                OnPropertyChanged(nameof(FontStyle));
                OnPropertyChanged(nameof(FontSize));
                OnPropertyChanged(nameof(TextColor));
                OnPropertyChanged(nameof(PlayerFontWeight));
                OnPropertyChanged(nameof(PlayerFontStyle));
                OnPropertyChanged(nameof(PlayerFontSize));
                OnPropertyChanged(nameof(PlayerTextColor));
                OnPropertyChanged(nameof(PlayerStyle));
            }
        }

        /// <summary>
        /// Hidden from the property grid; when it changes, the effective font and color getters
        /// switch styles, hence the four extra notifications.
        /// </summary>
        private bool _isPlayer;
        [Category("Text")]
        [Browsable(false)]
        public bool IsPlayer
        {
            get => _isPlayer;
            set
            {
                if (_isPlayer == value) return;
                _isPlayer = value;
                OnPropertyChanged(nameof(FontWeight));
                OnPropertyChanged(nameof(FontStyle));
                OnPropertyChanged(nameof(FontSize));
                OnPropertyChanged(nameof(TextColor));
                OnPropertyChanged(nameof(IsPlayer));
            }
        }

        private NameMode _nameStyle;
        [NoBinding]
        [Category("Text")]
        public NameMode NameStyle
        {
            get => _nameStyle;
            set
            {
                if (_nameStyle == value) return;
                _nameStyle = value;
                OnPropertyChanged(nameof(NameStyle));
            }
        }

        [Category("Text")]
        public FontWeight PlayerFontWeight
        {
            get => PlayerStyle.FontWeight;
            set
            {
                if (PlayerFontWeight == value) return;
                // Writes into the existing PlayerStyle object, so PlayerStyle's own setter and its
                // full set of notifications do not run; only the effective property and this one
                // are announced.
                PlayerStyle.FontWeight = value;
                OnPropertyChanged(nameof(FontWeight));
                OnPropertyChanged(nameof(PlayerFontWeight));
            }
        }
        [Category("Text")]
        public FontStyle PlayerFontStyle
        {
            get => PlayerStyle.FontStyle;
            set
            {
                if (PlayerFontStyle == value) return;
                PlayerStyle.FontStyle = value;
                OnPropertyChanged(nameof(FontStyle));
                OnPropertyChanged(nameof(PlayerFontStyle));
            }
        }
        [Category("Text")]
        public double PlayerFontSize
        {
            get => PlayerStyle.FontSize;
            set
            {
                // Exact double comparison: any differing value, however small, is written and
                // notified.
                if (PlayerFontSize == value) return;
                PlayerStyle.FontSize = value;
                OnPropertyChanged(nameof(FontSize));
                OnPropertyChanged(nameof(PlayerFontSize));
            }
        }
        [Category("Text")]
        public Color PlayerTextColor
        {
            get => PlayerStyle.TextColor;
            set
            {
                // Color.Equals compares the ARGB components, so assigning an equal color raises
                // nothing.
                if (Color.Equals(PlayerTextColor, value)) return;
                PlayerStyle.TextColor = value;
                OnPropertyChanged(nameof(TextColor));
                OnPropertyChanged(nameof(PlayerTextColor));
            }
        }
        [Category("Text")]
        public FontWeight OpponentFontWeight
        {
            get => OpponentStyle.FontWeight;
            set
            {
                if (OpponentFontWeight == value) return;
                OpponentStyle.FontWeight = value;
                OnPropertyChanged(nameof(FontWeight));
                OnPropertyChanged(nameof(OpponentFontWeight));
            }
        }
        [Category("Text")]
        public FontStyle OpponentFontStyle
        {
            get => OpponentStyle.FontStyle;
            set
            {
                if (OpponentFontStyle == value) return;
                OpponentStyle.FontStyle = value;
                OnPropertyChanged(nameof(FontStyle));
                OnPropertyChanged(nameof(OpponentFontStyle));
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
                OnPropertyChanged(nameof(FontSize));
                OnPropertyChanged(nameof(OpponentFontSize));
            }
        }
        [Category("Text")]
        public Color OpponentTextColor
        {
            get => OpponentStyle.TextColor;
            set
            {
                if (Color.Equals(OpponentTextColor, value)) return;
                OpponentStyle.TextColor = value;
                OnPropertyChanged(nameof(TextColor));
                OnPropertyChanged(nameof(OpponentTextColor));
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        public override string Category => "Leaderboard";

        /// <summary>
        /// Defaults to 1; its text form feeds ExtraAdornerData, which is why that property is
        /// notified as well.
        /// </summary>
        private int _leaderboardPosition = 1;
        [Category("Leaderboard")]
        [WebIgnore]
        public int LeaderboardPosition
        {
            get => _leaderboardPosition;
            set
            {
                if (_leaderboardPosition == value) return;
                _leaderboardPosition = value;
                OnPropertyChanged(nameof(ExtraAdornerData));
                OnPropertyChanged(nameof(LeaderboardPosition));
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        [WebIgnore]
        public override string ExtraAdornerData => LeaderboardPosition.ToString();

        private bool _leaderboardPositionRelativeToPlayer;
        [Category("Leaderboard")]
        public bool LeaderboardPositionRelativeToPlayer
        {
            get => _leaderboardPositionRelativeToPlayer;
            set
            {
                if (_leaderboardPositionRelativeToPlayer == value) return;
                _leaderboardPositionRelativeToPlayer = value;
                OnPropertyChanged(nameof(LeaderboardPositionRelativeToPlayer));
            }
        }

        /// <summary>
        /// Overridden with its own backing field that starts empty; the Ordinal comparison skips
        /// the notification only on an exact character match.
        /// </summary>
        private string _noDataText = "";
        [Category("Display")]
        public override string NoDataText
        {
            get => _noDataText;
            set
            {
                if (String.Equals(_noDataText, value, StringComparison.Ordinal)) return;
                _noDataText = value;
                OnPropertyChanged(nameof(NoDataText));
            }
        }

        /// <summary>
        /// Shown when an opponent exists but GetValue yields null or NaN, as opposed to NoDataText
        /// for a missing opponent or game.
        /// </summary>
        private string _emptyValueText = "-";
        [Category("Display")]
        public string EmptyValueText
        {
            get => _emptyValueText;
            set
            {
                if (String.Equals(_emptyValueText, value, StringComparison.Ordinal)) return;
                _emptyValueText = value;
                OnPropertyChanged(nameof(EmptyValueText));
            }
        }

        /// <summary>
        /// Sign prefixes indexed by Math.Sign(value) + 1. A negative value maps to index 0 and gets
        /// no prefix, leaving the minus sign to the number's own formatting; zero maps to index 1
        /// and gets ±, and a positive value maps to index 2 and gets +.
        /// </summary>
        private string[] signs = new string[3] { string.Empty, "±", "+" };
        public override void UpdateData(GameData data, Action<IBindable> postAction)
        {
            // Starts from NoDataText, which stays when the item depends on the game and either no
            // game is running or no new data arrived.
            var text = NoDataText;
            // Items that are not game dependent skip this check and always go on to the opponent
            // lookup, even when NewData may be null.
            if (!GameDependant || (data.GameRunning && data.NewData != null))
            {
                if (LeaderboardItemExtensions.GetOpponent(this, data.NewData) == null)
                {
                    text = NoDataText;
                }
                else
                {
                    var value = GetValue(ref data.NewData);
                    // NaN is folded into the missing case because Math.Sign throws
                    // ArithmeticException for NaN, which would otherwise happen when building the
                    // prefix.
                    if (value != null && double.IsNaN(value.Value)) value = null;
                    if (value != null)
                    {
                        // Example with Format "0.0", empty before and after text and a culture
                        // that uses a dot separator: 2.5 gives "+2.5", 0 gives "±0.0" and -2.5
                        // gives "-2.5".
                        text = $"{TextBeforeValue}{signs[Math.Sign(value.Value) + 1]}{value.Value.ToString(Format)}{TextAfterValue}";
                    }
                    else
                    {
                        text = EmptyValueText;
                    }
                }
            }

            // Text is assigned only when the result differs, so an unchanged value does not
            // reassign it on every update.
            if (Text != text) Text = text;
        }
    }
}
