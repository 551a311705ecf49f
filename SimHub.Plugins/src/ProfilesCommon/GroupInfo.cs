/*
 * Groups items in a WPF collection view by their GroupInfo property, treating two groups as one
 * when their names are equal. GroupInfo holds the name, icon and game manager shown for a group.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace SimHub.Plugins.ProfilesCommon
{
    public class GameGroup : System.Windows.Data.PropertyGroupDescription
    {
        public GameGroup() : base("GroupInfo")
        {
            
        }

        public override bool NamesMatch(object thisgroup, object othergroup)
        {
            var thisGroupInfo = thisgroup as GroupInfo;
            var otherGroupInfo = othergroup as GroupInfo;
            // Only Name is compared, so groups with equal names but different icons merge.
            return thisGroupInfo.Name == otherGroupInfo.Name;
        }
    }

    public class GroupInfo : INotifyPropertyChanged
    {
        public ImageSource Icon { get; internal set; }
        public string Name { get; internal set; }
        public SupportedGameManager SupportedGameManager { get; internal set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
