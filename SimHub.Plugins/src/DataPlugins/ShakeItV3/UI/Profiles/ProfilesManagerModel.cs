/*
 * View model for the profile manager: Groups lists entries that each pair a ShakeIt profile with
 * an icon, a name and a SupportedGameManager, and View holds a collection view that only this
 * assembly can replace.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Profiles

{
    public class ProfilesManagerModel
    {
        public ICollectionView View { get; internal set; }
        public ObservableCollection<ProfileGroup> Groups { get; set; } = new ObservableCollection<ProfileGroup>();
        
    }

    public class ProfileGroup
    {
        public GroupInfo GroupInfo { get; set; }
        public ShakeItProfile Profile { get; internal set; }
    }

    public class GroupInfo
    {
        public ImageSource Icon { get; internal set; }

        public string Name { get; internal set; }
        public SupportedGameManager SupportedGameManager { get; internal set; }
    }
}
