/*
 * Enables its content only while the current game is allowed by GameRestriction. The constructor
 * subscribes to changes in the restriction's game collection. The handler reassigns the property
 * to itself, and the setter then raises notifications for GameRestriction and ContainerName. That
 * keeps the displayed name, built from FriendlyDescription, in step with edits to the list.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using System.Collections.Specialized;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.RGBDriver.UI.Group;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Groups
{
    [ContainerMetadata(80, "When game is within the selected games", "Enable content for the selected games", groupPath: "Conditional groups - Game status", enableAdditionnalGroupEditor: true)]
    public class CurrentGameGroupContainer : ConditionnalGroupContainer
    {
        private SupportedGameList _gameRestriction = new SupportedGameList();

        public CurrentGameGroupContainer() : base() 
        {
            // The subscription is tied to the list created at field initialisation. The setter is
            // only ever given that same instance here, so the handler stays attached.
            this.GameRestriction.SupportedGames.CollectionChanged += SupportedGames_CollectionChanged;
        }

        private void SupportedGames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.GameRestriction = GameRestriction;
        }

        protected override bool IsActive(LedsGameData data)
        {
            // Hands the decision to the restriction, using the game name from the current frame
            // data.
            return GameRestriction.IsAllowed(data.GameName);
        }

        public SupportedGameList GameRestriction
        {
            get => _gameRestriction;
            private set
            {
                _gameRestriction = value; 
                RaisePropertyChanged(nameof(ContainerName));
                RaisePropertyChanged(nameof(GameRestriction));
            }
        }
        [JsonIgnore()]
        public override Control AdditionnalGroupEditor => new CurrentGameGroup();

        public override string ContainerName => $"When current game is {GameRestriction.FriendlyDescription}";
    }
}
