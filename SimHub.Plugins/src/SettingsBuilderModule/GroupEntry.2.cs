/*
 * A group holds child settings and forwards tree operations to them. Update recurses with the same
 * exclusion set, GetProperties concatenates every child's properties, and GetValue returns the
 * first non-null answer among the children in order.
 */
using System.Collections.Generic;

namespace SimHub.Plugins.SettingsBuilderModule
{
    public class GroupEntry : SettingEntryBase, ISettingCollection
    {
        public SettingsCollection Settings { get; } = new();

        public GroupEntry()
        {
            Label = "Settings group";
        }

        public override bool Shown => true;

        public override void OnParentChanged()
        {
            // Keeps the child collection's builder in step with the group's parent whenever the
            // parent changes.
            Settings.SettingsBuilder = Parent;
        }

        public override void Update(SettingsBuilder settingsBuilder, HashSet<ISettingEntry> toExclude)
        {
            base.Update(settingsBuilder, toExclude);
            foreach (var setting in Settings)
                setting.Update(settingsBuilder, toExclude);
        }

        public override IEnumerable<KeyValuePair<string, object>> GetProperties()
        {
            foreach (var setting in Settings)
                foreach (var element in setting.GetProperties())
                    yield return new(element.Key, element.Value);
        }

        public override object GetValue(string name)
        {
            foreach (var setting in Settings)
            {
                var val = setting.GetValue(name);
                if (val != null)
                    return val;
            }

            return null;
        }

        /// <summary>
        /// A group has no value of its own to copy.
        /// </summary>
        public override void CopyValueFrom(ISettingEntry sourceValue)
        {
        }
    }
}
