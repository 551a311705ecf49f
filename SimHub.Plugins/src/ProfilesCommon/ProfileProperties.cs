/*
 * Edits an IProfile in a dialog. The profile-taking constructor builds the list of games the
 * profile may target and binds the view to the profile. It also seeds a candidate car from the
 * plugin manager's last active car. A weak subscription to ActiveCarChanged keeps that candidate
 * current by updating it on the UI thread. Button handlers write the current game, a derived name
 * or the candidate car straight into the profile. Save closes with OK and cancel closes with no
 * explicit result, so callers read the outcome from ShowPropertiesWindow.
 */
using SimHub.Plugins.UI;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using SimHub.Plugins.Styles;
using WelraLix;

namespace SimHub.Plugins.ProfilesCommon
{
    /// <summary>
    /// Logique d'interaction pour ProfileProperties.xaml
    /// </summary>
    public partial class ProfileProperties : SHDialogContentBase
    {
        /// <summary>
        /// Profile being edited. It is assigned only by the profile-taking constructor, so the
        /// parameterless constructor leaves it null and the click handlers that use it need the
        /// other constructor.
        /// </summary>
        IProfile Profile;

        public static readonly DependencyProperty AvailableGamesProperty = DependencyProperty.Register("AvailableGames", typeof(ObservableCollection<ProfileGame>), typeof(ProfileProperties));
        public ObservableCollection<ProfileGame> AvailableGames
        {
            get { return (ObservableCollection<ProfileGame>)GetValue(AvailableGamesProperty); }
            set { SetValue(AvailableGamesProperty, value); }
        }

        public ProfileProperties()
        {
            InitializeComponent();
        }

        public async Task<System.Windows.Forms.DialogResult> ShowPropertiesWindow(System.Windows.FrameworkElement owner)
        {
            // Opens at 800 by 1000, resizable with height limited automatically, and the Escape
            // key does not close the dialog.
            return await ShowDialogWindowAsync(owner, new WindowOptions()
            {
                DialogOptions = DialogOptions.AutoLimitHeight | DialogOptions.Resizable | DialogOptions.DoNotCloseOnEscape,
                WindowStartWidth = 800,
                WindowStartHeight = 1000
            });
        }

        public ProfileProperties(IProfile profile)
        {
            InitializeComponent();

            Profile = profile;
            ProfileContent = profile.ProfileContentControl;
            // When the profile filters by game family, only games of its target family are kept.
            // The rest are sorted by name and wrapped as ProfileGame items carrying code, manager
            // and label.
            var gamesList = Configuration.Games.Where(i => (!profile.FilterByGameFamily || i.GameFamily == profile.TargetGameFamily)).OrderBy(i => i.Name).Select(i => new ProfileGame() { GameCode = i.Code, SupportedGameManager = i, Label = i.Name }).ToList();
            // The entry with a null code and null manager stands for any game and is put at index
            // 0, so it lists ahead of the sorted games.
            gamesList.Insert(0, new ProfileGame() { SupportedGameManager = null, GameCode = null, Label = "Any game" });

            AvailableGames = new ObservableCollection<ProfileGame>(gamesList);

            // Bindings edit the profile object directly, so changes apply to it even before save
            // is pressed.
            DataContext = profile;
            CandicateCarChoice = CarChoiceHelper.FromCarId(PluginManager.Instance.GameName, PluginManager.Instance.LastCarId);

            // The weak handler lets the dialog be collected without an explicit unsubscribe, since
            // none is made when it closes.
            WeakEventManager<PluginManagerEvents, EventArgs>.AddHandler(PluginManagerEvents.Instance, "ActiveCarChanged", UpdateLastCarId);
        }

        void UpdateLastCarId(object sender, EventArgs e)
        {
            // The event can be raised off the UI thread, and a dependency property must be set on
            // its dispatcher's thread. Invoke blocks the raising thread until the value is set.
            Application.Current.Dispatcher.Invoke(() =>
            {
                CandicateCarChoice = CarChoiceHelper.FromCarId(PluginManager.Instance.GameName, PluginManager.Instance.LastCarId);
            });
        }

        public static readonly DependencyProperty CandicateCarChoiceProperty = DependencyProperty.Register("CandicateCarChoice", typeof(CarChoice), typeof(ProfileProperties));
        public CarChoice CandicateCarChoice
        {
            get { return (CarChoice)GetValue(CandicateCarChoiceProperty); }
            set { SetValue(CandicateCarChoiceProperty, value); }
        }

        public static readonly DependencyProperty IsCreateModeProperty = DependencyProperty.Register("IsCreateMode", typeof(bool), typeof(ProfileProperties), new PropertyMetadata(false));
        public bool IsCreateMode
        {
            get { return (bool)GetValue(IsCreateModeProperty); }
            set { SetValue(IsCreateModeProperty, value); }
        }


        public static readonly DependencyProperty ProfileContentProperty = DependencyProperty.Register("ProfileContent", typeof(object), typeof(ProfileProperties), new UIPropertyMetadata(null));
        public object ProfileContent
        {
            get { return GetValue(ProfileContentProperty); }
            set { SetValue(ProfileContentProperty, value); }
        }

        public override string Title
        {
            get { return SLoc.GetValue("ShakeItSettings_PROFILEPROPERTIES"); }
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            Close(System.Windows.Forms.DialogResult.OK);
        }

        private void SetToCurrentGame_Click(object sender, RoutedEventArgs e)
        {
            Profile.GameCode = PluginManager.Instance.GameName;
        }

        private void SetToCurrentGameName_Click(object sender, RoutedEventArgs e)
        {
            // A null game code means the any-game entry. Otherwise the name comes from the game
            // manager, which relies on SupportedGameManager being set whenever GameCode is.
            Profile.Name = Profile.GameCode == null ? "Any game" : Profile.SupportedGameManager.Name;
        }

        private void SHFilterComboBox_OnFilter(object sender, SHFilterComboBox.FilterEventArgs e)
        {
            var pg = e.Value as ProfileGame;

            if(pg != null)
            {
                // Matching is a case-insensitive substring test, so input "cor" shows a label
                // "Assetto Corsa". A null label counts as empty, and items that are not
                // ProfileGame leave Show untouched.
                e.Show = (pg.Label ?? "").ToLower().Contains(e.Input.ToLower());
            }
        }

        private void SetToLastCar_Click(object sender, RoutedEventArgs e)
        {
            if (CandicateCarChoice != null)
            {
                // The game code is set whether or not the car is added below.
                Profile.GameCode = CandicateCarChoice.GameCode;

                // The car is added only if no existing choice has the same CarId, so repeated
                // clicks never duplicate it.
                if (!Profile.CarChoices.Any(i => i.CarId == CandicateCarChoice.CarId))
                {
                    Profile.CarChoices.Add(CandicateCarChoice);
                }
            }
        }
    }
}
