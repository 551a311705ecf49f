using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.Dash
{
    /// <summary>
    /// A screen the display managers rotate: its name (for its actions) and whether it is shown while a game
    /// runs, while none runs, or only by its actions.
    /// </summary>
    public abstract class DisplayBase : INotifyPropertyChanged
    {
        private string _ScreenName;
        private bool _GameRunningScreen;
        private bool _GameNotRunningScreen;

        public string ScreenName { get => _ScreenName; set { if (_ScreenName == value) return; _ScreenName = value; RaisePropertyChanged(nameof(ScreenName)); } }
        public bool GameRunningScreen { get => _GameRunningScreen; set { if (_GameRunningScreen == value) return; _GameRunningScreen = value; RaisePropertyChanged(nameof(GameRunningScreen)); } }
        public bool GameNotRunningScreen { get => _GameNotRunningScreen; set { if (_GameNotRunningScreen == value) return; _GameNotRunningScreen = value; RaisePropertyChanged(nameof(GameNotRunningScreen)); } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A screen whose modules show an announce text when it comes up.
    /// </summary>
    public interface IAnnouncableDisplay
    {
    }
}
