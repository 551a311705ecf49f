/*
 * A profile tied to a game code and car choices, with an id, name, display name, author,
 * description, icon and last-load time. IsMatch takes the current game and car id;
 * TargetGameFamily and FilterByGameFamily work on game family. SupportedGameManager has
 * JsonIgnore.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using GameReaderCommon;
using Newtonsoft.Json;
using System.Windows.Media;

namespace SimHub.Plugins.ProfilesCommon
{
    public interface IProfile
    {
        DateTime LastLoaded { get; set; }


        Guid ProfileId { get; set; }

        [JsonIgnore]
        SupportedGameManager SupportedGameManager { get; }        

        string GameCode { get; set; }

        ObservableCollection<CarChoice> CarChoices { get; }

        string Name { get; set; }

        string DisplayName { get; }

        string Description { get; set; }

        string Author { get; set; }

        ImageSource GameIcon { get; }

        Control ProfileContentControl { get; }

        bool IsMatch(string currentGame, string currentCarId);

        GameFamily TargetGameFamily { get; set; }

        bool FilterByGameFamily { get; }

        bool IsBuiltIn { get; set; }
    }
}
