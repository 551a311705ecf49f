using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Buttons
{
    /// <summary>
    /// Settings of the screen navigation buttons: the screen to go to, whether going there forgets the
    /// screens visited before, and whether the button is disabled while that screen is shown.
    /// </summary>
    public class ScreenTargetSettings : INotifyPropertyChanged, ISettingsBase
    {
        Guid screenId;
        bool clearNavigationHistory;
        bool disableButtonIfCurrentScreen;
        DashControlBehaviorBase linkedBehavior;

        public Guid ScreenId { get => screenId; set { if (screenId == value) return; screenId = value; OnPropertyChanged(); } }

        public bool ClearNavigationHistory { get => clearNavigationHistory; set { if (clearNavigationHistory == value) return; clearNavigationHistory = value; OnPropertyChanged(); } }

        public bool DisableButtonIfCurrentScreen { get => disableButtonIfCurrentScreen; set { if (disableButtonIfCurrentScreen == value) return; disableButtonIfCurrentScreen = value; OnPropertyChanged(); } }

        [JsonIgnore]
        public DashControlBehaviorBase LinkedBehavior { get => linkedBehavior; set { if (Equals(linkedBehavior, value)) return; linkedBehavior = value; OnPropertyChanged(); } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
