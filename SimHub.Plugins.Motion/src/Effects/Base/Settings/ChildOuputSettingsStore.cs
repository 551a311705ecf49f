/*
 * Keeps the ordered list of output settings for one effect's settings object and matches each
 * entry to a live ChildOutput by its MotionTarget and ChildOutputCategory. GetChildOutputSettings
 * finds or creates an entry, moves it to the asked position, links the entry and the output both
 * ways, subscribes to its changes and marks it requested. DeleteUnrequested then drops entries
 * that no call asked for. Changes to the enabled flag, the value or the reversal are passed on as
 * a settings-changed signal of the owning settings.
 */
using PropertyChanged;
using SimHub.Plugins.Motion.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class ChildOuputSettingsStore
    {
        /// <summary>
        /// Owner whose RaiseSettingsChanged is called when a tracked property of an entry changes.
        /// </summary>
        private MotionEffectSettingsBase Settings;


        [DoNotNotify]
        public ObservableCollection<ChildOuputSettings> ChildOutputSettings { get; } = new ObservableCollection<ChildOuputSettings>();


        public ChildOuputSettingsStore(MotionEffectSettingsBase settings)
        {
            this.Settings = settings;
        }


        /// <summary>
        /// Runs before deserialization fills this get-only collection, so loaded entries replace
        /// the current ones instead of being appended after them.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            this.ChildOutputSettings.Clear();
        }


        /// <summary>
        /// Returns the first entry with the same target and category as the output, or null if
        /// there is none.
        /// </summary>
        public ChildOuputSettings FindChildOutputSettings(ChildOutput childOutput)
        {
            return this.ChildOutputSettings.FirstOrDefault(i => childOutput.MotionTarget == i.MotionTarget
                && childOutput.ChildOutputCategory == i.ChildOutputCategory);
        }


        /// <summary>
        /// Example: the list is [A, B] and C is new, so it is appended at index 2; with index 0,
        /// Move(2, 0) gives [C, A, B]. The index must be within the list, or Move throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ChildOuputSettings GetChildOutputSettings(int index, ChildOutput childOutput, MotionTarget motionTarget, ChildOutputCategory childOutputCategory, double? defaultOutputValue)
        {
            // Locks the collection so that find, add and move happen as one step across threads.
            lock (ChildOutputSettings)
            {
                var res = FindChildOutputSettings(childOutput);

                if (res == null)
                {
                    res = new ChildOuputSettings(motionTarget, childOutputCategory);
                    // The default value is applied only to a new entry; an existing entry keeps
                    // its stored value.
                    if (defaultOutputValue.HasValue)
                        res.OutputValue = defaultOutputValue.Value;


                    this.ChildOutputSettings.Add(res);
                }

                if (this.ChildOutputSettings.IndexOf(res) != index)
                    this.ChildOutputSettings.Move(this.ChildOutputSettings.IndexOf(res), index);


                res.ChildOutput = childOutput;
                res.ChildOutput.ChildOuputSettings = res;


                // Removing the handler before adding it keeps repeated calls for the same entry
                // from subscribing twice; removing a handler that was never added does nothing.
                res.PropertyChanged -= Res_PropertyChanged;
                res.PropertyChanged += Res_PropertyChanged;
                res.Requested = true;
                res.ChildOuputSettingsStore = this;
                return res;
            }
        }

        /// <summary>
        /// Only these three properties count as a settings change; MigrationWarn and the runtime
        /// links do not.
        /// </summary>
        private void Res_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ChildOuputSettings.IsEnabled)
                || e.PropertyName == nameof(ChildOuputSettings.OutputValue)
                || e.PropertyName == nameof(ChildOuputSettings.IsReversed))
            {
                this.Settings.RaiseSettingsChanged();
            }
        }


        internal void DeleteUnrequested()
        {
            // ToList takes a copy first, because removing items while enumerating the live
            // collection would throw InvalidOperationException.
            foreach (var unrequested in this.ChildOutputSettings.Where(i => i.Requested == false).ToList())
                this.ChildOutputSettings.Remove(unrequested);
        }
    }
}
