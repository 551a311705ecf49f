/*
 * A dialog that lists the non-hidden container factories, grouped under category headers and
 * narrowed by a search box. UpdateView rebuilds the item collection and its grouped view for each
 * filter, and publishes both through the model that serves as DataContext. The user confirms with
 * the save button or a double-click. Either one raises OK with a one-element list holding the
 * chosen factory, then closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using PropertyChanged;

using SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Utilities;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.UI
{
    /// <summary>
    /// EffectPicker.xaml 的交互逻辑
    /// </summary>
    public partial class EffectPicker : SHDialogContentBase
    {
        public EffectPickerModel Model { get; }
        public IEnumerable<RGBContainerFactory> Factories { get; }
        /// <summary>
        /// Leaves Model and Factories null, so UpdateView must not run on an instance built this
        /// way.
        /// </summary>
        public EffectPicker()
        {
            InitializeComponent();

        }

        public EffectPicker(IEnumerable<RGBContainerFactory> factories)
        {
            InitializeComponent();
            this.Factories = factories;
            this.Model = new EffectPickerModel();
            // A null filter matches everything because Filter treats null as an empty string.
            UpdateView(null);

            DataContext = Model;
        }
        private void UpdateView(string filter)
        {
            Model.Groups = new System.Collections.ObjectModel.ObservableCollection<EffectInfo>();
            System.ComponentModel.ICollectionView view;
            // Hidden factories never appear. Items are sorted by FactoryOrder first and by Group
            // within the same order.
            foreach (var item in Factories.Where(i => !i.Hidden).OrderBy(i => i.FactoryOrder).ThenBy(i => i.Group))
            {
                // An item is kept if the search text appears, ignoring case, in its group, name or
                // description. For example, "rpm" matches a name of "RPM Leds".
                if (Filter(filter, item.Group) || 
                    Filter(filter, item.Name)||
                    Filter(filter, item.Description) )
                {
                    // Every item gets its own CategoryGroupInfo instance, so grouping relies on
                    // CategoryGroup comparing names rather than references.
                    Model.Groups.Add(new EffectInfo() { EffectFactory = item, CategoryGroupInfo = new CategoryGroupInfo() { Name = item.Group, Order = item.FactoryOrder } });
                }
            }
            // A fresh collection gets a fresh default view, so the grouping has to be set up again
            // on each rebuild.
            view = System.Windows.Data.CollectionViewSource.GetDefaultView(Model.Groups);

            view.GroupDescriptions.Clear();
            view.GroupDescriptions.Add(new CategoryGroup());

            Model.View = view;
        }

        private bool Filter(string input, string value)
        {
            // Lower-cases both sides using the current culture, then does a substring test; an
            // empty input is contained in every string.
            return (value ?? "").ToLower().Contains((input ?? "").ToLower());
        }

        public event EventHandler<List<RGBContainerFactory>> OK;
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no item is selected, so the dialog stays open.
            if (lstEffects.SelectedItem != null)
            {
                OK?.Invoke(sender, new List<RGBContainerFactory>() { (lstEffects.SelectedItem as EffectInfo).EffectFactory });
                Close();
            }
        }
        private void item_Click(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click confirms. It uses the list's current selection rather than the
            // clicked element, so the item must already be selected when the click arrives.
            if (e.ClickCount == 2)
            {
                OK?.Invoke(sender, new List<RGBContainerFactory>() { (lstEffects.SelectedItem as EffectInfo).EffectFactory });
                Close();
            }
        }

        private void TxtSearch_FilterChanged(object sender, string e)
        {
            UpdateView(e);
        }
    }

    [AddINotifyPropertyChangedInterface]
    public class EffectPickerModel
    {
        private System.Collections.ObjectModel.ObservableCollection<EffectInfo> groups = new System.Collections.ObjectModel.ObservableCollection<EffectInfo>();
        public System.Collections.ObjectModel.ObservableCollection<EffectInfo> Groups
        {
            get { return groups; }
            set
            {
                // Skips reassignment when the same instance is set again.
                if (object.Equals(groups, value)) return;
                groups = value;
            }
        }
        private System.ComponentModel.ICollectionView view;

        public System.ComponentModel.ICollectionView View { get => view; internal set
            {
                if (object.Equals(view, value)) return;
                view = value;
            }
        }
    }

    /// <summary>
    /// Groups items by their CategoryGroupInfo property, and treats two infos with the same Name as
    /// one group.
    /// </summary>
    public class CategoryGroup : System.Windows.Data.PropertyGroupDescription
    {
        public CategoryGroup() : base("CategoryGroupInfo") { }
        public override bool NamesMatch(object thisgroup, object othergroup)
        {
            CategoryGroupInfo item = thisgroup as CategoryGroupInfo;
            CategoryGroupInfo other = othergroup as CategoryGroupInfo;
            
            // Both arguments are expected to be CategoryGroupInfo; any other type makes the cast
            // yield null and the member access throw.
            return item.Name == other.Name;
        }
    }
    public class EffectInfo
    {
        public RGBContainerFactory EffectFactory { get; internal set; }
        public CategoryGroupInfo CategoryGroupInfo { get;set; }
    }
    public class CategoryGroupInfo
    {
        public string Name { get; internal set; }
        public int Order { get; internal set; }
    }
}
