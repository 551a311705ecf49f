/*
 * Non-generic profile contract: a Guid id, game code, name, description, author and car choices,
 * plus a read-only display name, game icon and content control. IsMatch tests a game and car id; a
 * target GameFamily, built-in flag and last-loaded time are stored, and SupportedGameManager is
 * excluded from JSON.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Newtonsoft.Json;
using GameReaderCommon;

namespace SimHub.Plugins.ProfilesCommon
{
    public interface IProfile
    {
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

        DateTime LastLoaded { get; set; }
    }
}
