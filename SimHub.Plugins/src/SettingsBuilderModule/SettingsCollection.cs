using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SimHub.Plugins.SettingsBuilderModule
{
    /// <summary>
    /// Child entries of a container. Each entry added is attached to the owner, the settings root
    /// and the owner's value store.
    /// </summary>
    public class SettingsCollection : ObservableCollection<ISettingEntry>
    {
        private readonly ISettingContainer owner;
        private SettingsBuilder settingsRoot;

        public SettingsCollection()
        {
        }

        public SettingsCollection(ISettingContainer owner)
        {
            this.owner = owner;
        }

        public SettingsBuilder SettingsRoot
        {
            get => settingsRoot;
            set
            {
                settingsRoot = value;
                foreach (var setting in this)
                {
                    setting.SettingsRoot = value;
                }
            }
        }

        protected override void InsertItem(int index, ISettingEntry item)
        {
            Attach(item);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, ISettingEntry item)
        {
            Attach(item);
            base.SetItem(index, item);
        }

        private void Attach(ISettingEntry item)
        {
            if (item == null)
            {
                return;
            }

            item.Parent = owner;
            item.SettingsRoot = SettingsRoot;
            if (owner is ISettingCollection collection && collection.ExternalSettingsValuesStore != null)
            {
                item.SetExternalSettingsValuesStore(collection.ExternalSettingsValuesStore);
            }

            // The parent decides the scope names, so the entry rebinds its store slots.
            item.NotifyTreeChanged();
        }

        /// <summary>
        /// Every entry of the tree, depth first; nested collections come right after their owner.
        /// </summary>
        public IEnumerable<ISettingEntry> GetAllChildsRecursive()
        {
            foreach (var setting in this)
            {
                yield return setting;
                if (setting is ISettingCollection collection)
                {
                    foreach (var child in collection.Settings.GetAllChildsRecursive())
                    {
                        yield return child;
                    }
                }
            }
        }
    }
}
