/*
 * Paints one leaderboard row's rectangle in a color chosen on every data update. UpdateData looks
 * up the row's opponent for this item from the new data, then picks a color in layers. It starts
 * from the default color, switches to the no-opponent color when the row is empty, or otherwise to
 * the alternate color on even positions and then to the player color when the row holds the
 * player. The result is written to BackgroundColor, which every update overwrites, before the base
 * rectangle update runs.
 */
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    /// <summary>
    /// Displays a rectangle colored by leaderboard scope.
    /// </summary>
    public class LeaderBoardBackground : RectangleItem, ILeaderboardItem, IBuiltIn
    {
        /// <summary>
        /// Backing store for the painted color; it starts black and is replaced by the computed
        /// color on the first update.
        /// </summary>
        private Color _backgroundColor = Colors.Black;
        /// <summary>
        /// Hidden from the property grid because UpdateData overwrites any edited value; the
        /// leaderboard colors below are what users set instead.
        /// </summary>
        [Browsable(false)]
        [Category("General")]
        public override Color BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                if (Color.Equals(_backgroundColor, value)) return;
                _backgroundColor = value;
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }

        private LeaderBoardMode _leaderboardMode;
        [PropertyOrder(0)]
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
        /// Defaults to 1. Its parity, not the opponent's race position, drives the alternate color
        /// in UpdateData; negative even values count too, since -2 % 2 is 0 in C#.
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
                // ExtraAdornerData is derived from this value, so its change is announced along
                // with the position itself.
                OnPropertyChanged(nameof(ExtraAdornerData));
                OnPropertyChanged(nameof(LeaderboardPosition));
            }
        }

        /// <summary>
        /// Text form of the configured position; it is computed, so it is hidden, not serialized to
        /// JSON and skipped by WebIgnore.
        /// </summary>
        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]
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

        private Color _defaultBackgroundColor = Colors.Black;
        [PropertyOrder(10)]
        [Category("Leaderboard")]
        public Color DefaultBackgroundColor
        {
            get => _defaultBackgroundColor;
            set
            {
                if (Color.Equals(_defaultBackgroundColor, value)) return;
                _defaultBackgroundColor = value;
                OnPropertyChanged(nameof(DefaultBackgroundColor));
            }
        }

        /// <summary>
        /// Transparent by default, so an empty row shows nothing unless this color is changed or
        /// disabled.
        /// </summary>
        private Color _noOpponentBackgroundColor = Colors.Transparent;
        [PropertyOrder(11)]
        [Category("Leaderboard")]
        public Color NoOpponentBackgroundColor
        {
            get => _noOpponentBackgroundColor;
            set
            {
                if (Color.Equals(_noOpponentBackgroundColor, value)) return;
                _noOpponentBackgroundColor = value;
                OnPropertyChanged(nameof(NoOpponentBackgroundColor));
            }
        }

        private bool _noOpponentBackgroundColorEnabled = true;
        [PropertyOrder(12)]
        [Category("Leaderboard")]
        public bool NoOpponentBackgroundColorEnabled
        {
            get => _noOpponentBackgroundColorEnabled;
            set
            {
                if (_noOpponentBackgroundColorEnabled == value) return;
                _noOpponentBackgroundColorEnabled = value;
                OnPropertyChanged(nameof(NoOpponentBackgroundColorEnabled));
            }
        }

        /// <summary>
        /// Black at alpha 128 of 255, so content behind shows through about half on alternating
        /// rows.
        /// </summary>
        private Color _alternateBackgroundColor = Color.FromArgb(128, 0, 0, 0);
        [PropertyOrder(20)]
        [Category("Leaderboard")]
        public Color AlternateBackgroundColor
        {
            get => _alternateBackgroundColor;
            set
            {
                if (Color.Equals(_alternateBackgroundColor, value)) return;
                _alternateBackgroundColor = value;
                OnPropertyChanged(nameof(AlternateBackgroundColor));
            }
        }

        private bool _alternateBackgroundColorEnabled = true;
        [PropertyOrder(21)]
        [Category("Leaderboard")]
        public bool AlternateBackgroundColorEnabled
        {
            get => _alternateBackgroundColorEnabled;
            set
            {
                if (_alternateBackgroundColorEnabled == value) return;
                _alternateBackgroundColorEnabled = value;
                OnPropertyChanged(nameof(AlternateBackgroundColorEnabled));
            }
        }

        private Color _playerBackgroundColor = Colors.Red;
        [PropertyOrder(30)]
        [Category("Leaderboard")]
        public Color PlayerBackgroundColor
        {
            get => _playerBackgroundColor;
            set
            {
                if (Color.Equals(_playerBackgroundColor, value)) return;
                _playerBackgroundColor = value;
                OnPropertyChanged(nameof(PlayerBackgroundColor));
            }
        }

        /// <summary>
        /// Off by default, so the player's row keeps the default or alternate color until this is
        /// enabled.
        /// </summary>
        private bool _playerBackgroundColorEnabled;
        [PropertyOrder(31)]
        [Category("Leaderboard")]
        public bool PlayerBackgroundColorEnabled
        {
            get => _playerBackgroundColorEnabled;
            set
            {
                if (_playerBackgroundColorEnabled == value) return;
                _playerBackgroundColorEnabled = value;
                OnPropertyChanged(nameof(PlayerBackgroundColorEnabled));
            }
        }

        public override void UpdateData(GameData data, Action<IBindable> postAction)
        {
            var opponent = LeaderboardItemExtensions.GetOpponent(this, data.NewData);
            // Layering starts from the default; each later check may replace it, so the last
            // matching rule wins.
            var backgroundColor = DefaultBackgroundColor;

            if (opponent == null)
            {
                // With the no-opponent color disabled, an empty row keeps the default color.
                if (NoOpponentBackgroundColorEnabled) backgroundColor = NoOpponentBackgroundColor;
            }
            else
            {
                // Parity comes from the configured LeaderboardPosition: position 4 with the
                // alternate enabled gets AlternateBackgroundColor, while position 3 keeps the
                // default.
                if (AlternateBackgroundColorEnabled && LeaderboardPosition % 2 == 0) backgroundColor = AlternateBackgroundColor;
                // Checked after the alternate rule so the player color takes precedence: the
                // player shown at position 4 with both enabled gets PlayerBackgroundColor.
                if (opponent.IsPlayer && PlayerBackgroundColorEnabled) backgroundColor = PlayerBackgroundColor;
            }

            // Assigning only on a real change avoids reassigning the property on every update
            // while the row's color is stable.
            if (BackgroundColor != backgroundColor) BackgroundColor = backgroundColor;

            base.UpdateData(data, postAction);
        }

        #region IBuiltIn
        public string Category => "Leaderboard";

        public override string ComponentTypeName => "Opponent Row Background";
        #endregion
    }
}
