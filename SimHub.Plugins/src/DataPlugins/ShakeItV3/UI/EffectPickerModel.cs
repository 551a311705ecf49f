/*
 * Holds the picker's list and grouped view, and defines how items are grouped by effect group.
 * PropertyChanged (Fody) weaves change notification into the model's properties, so replacing
 * Groups or View in UpdateView updates the bindings.
 */
using PropertyChanged;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI
{
    [AddINotifyPropertyChangedInterface]
    public class EffectPickerModel
    {
        ObservableCollection<EffectInfo> groups = new ObservableCollection<EffectInfo>();
        /// <summary>
        /// Assigning the same collection instance returns early and leaves the field untouched.
        /// </summary>
        public ObservableCollection<EffectInfo> Groups { get { return groups; } set { if (object.Equals(groups, value)) return; groups = value; } }
        public ICollectionView View { get; internal set; }
    }

    public class CategoryGroup : PropertyGroupDescription
    {
        /// <summary>
        /// Groups items by the value of each EffectInfo's CategoryGroupInfo property.
        /// </summary>
        public CategoryGroup() : base("CategoryGroupInfo") { }
        public override bool NamesMatch(object thisgroup, object othergroup)
        {
            var x = thisgroup as CategoryGroupInfo;
            var y = othergroup as CategoryGroupInfo;
            // Compares the group name text rather than the instances, so effects with equal group
            // text share one group.
            return x.Name.Value == y.Name.Value;
        }
    }

    public class EffectInfo
    {
        public Settings.EffectFactory EffectFactory { get; internal set; }
        public CategoryGroupInfo CategoryGroupInfo { get; set; }
    }

    public class CategoryGroupInfo
    {
        public WelraLix.ITranslatableString Name { get; internal set; }
        /// <summary>
        /// Taken from the factory's EffectOrder when the item is built.
        /// </summary>
        public int Order { get; internal set; }
    }
}
