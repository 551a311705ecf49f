/*
 * Snapshots a profile, with its global settings, effects and presets, and diffs two snapshots into
 * rows of key, old value and new value. Compare flattens both revisions with FlattenRevision. That
 * method serializes settings to JSON with obsolete members dropped, turns the JObjects into nested
 * dictionaries, and walks them into dotted keys with string values. The two key lists are then
 * merged so keys found only in the old revision keep their relative place. Flattening calls
 * UpdateCurrentPlatform on every effect, so diffing changes the platform state of the effect
 * objects it reads.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using TaltaZa.Extensions;

namespace Simhub.Plugins.Motion.Settings
{
    public class ProfileRevision
    {
        public ProfileSettings ProfileSettings { get; set; }
        public List<IMotionEffect> Effects { get; set; }
        public string RevisionTitle { get; set; }
        public DateTime CreatedAt { get; set; }
        public List<ProfilePreset> Presets { get; internal set; } = new List<ProfilePreset>();

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // Drops null entries after deserialization so that FlattenRevision can dereference
            // each effect without checks.
            Effects.RemoveAll(i => i == null);
        }

        /// <summary>
        /// The argument is the old revision and this instance is the new one. A row is emitted for
        /// every key, changed or not, and a side lacking the key shows the text "null". Any
        /// exception is logged, and the rows built up to that point are returned.
        /// </summary>
        public List<RevisionChanges> Compare(MotionDevice device, ProfileRevision profileRevision, Type effectFilter = null)
        {
            var changes = new List<RevisionChanges>();
            try
            {
                var old = FlattenRevision(device, profileRevision, effectFilter);
                var newEntries = FlattenRevision(device, this, effectFilter);

                // When a key repeats, only its first value is kept.
                var oldByKey = old.GroupBy(i => i.Key).ToDictionary(i => i.Key, i => i.FirstOrDefault().Value);
                var newByKey = newEntries.GroupBy(i => i.Key).ToDictionary(i => i.Key, i => i.FirstOrDefault().Value);

                // New keys are deduplicated because MergeOrderedLists builds a dictionary from its
                // first list, and that would throw on duplicates.
                var final = MergeOrderedLists(newEntries.Select(i => i.Key).Distinct().ToList(), old.Select(i => i.Key).ToList());
                foreach (var item in final)
                {
                    var oldV = oldByKey.GetValueOrDefault(item);
                    var newV = newByKey.GetValueOrDefault(item);


                    changes.Add(new RevisionChanges { Key = item, OldValue = oldV ?? "null", NewValue = newV ?? "null" });
                }
            }
            catch (Exception ex)
            {
                SimHub.Motion.MotionLogging.Current.Error("Error comparing revisions" + ex.ToString());
            }

            return changes;
        }

        /// <summary>
        /// Returns A with each item of B that A lacks inserted right after the last B item already
        /// placed. With no such item, it goes at the start. Example: with A = [a, c] and B = [a, b,
        /// c, d], b goes after a, giving [a, b, c], and d goes after c, giving [a, b, c, d]. With A
        /// = [a] and B = [x, y], x goes at 0 and y after x, giving [x, y, a].
        /// </summary>
        public static List<string> MergeOrderedLists(List<string> A, List<string> B)
        {
            var result = new List<string>(A);
            // Use a dictionary to keep track of the index of items for faster lookup
            var indexLookup = result.Select((v, i) => (v, i)).ToDictionary(x => x.v, x => x.i);

            string anchor = null;

            foreach (var item in B)
            {
                if (indexLookup.ContainsKey(item))
                {
                    // If the item already exists in A, update the anchor
                    anchor = item;
                }
                else
                {
                    // Insert the item after the anchor or at the beginning if no anchor exists
                    var insertIndex = 0; // Default to inserting at the beginning

                    if (anchor != null)
                    {
                        insertIndex = indexLookup[anchor] + 1;  // Insert after the anchor if available
                    }

                    // Inserting shifts every later index by one, which is why the lookup is
                    // rebuilt right after this insert.
                    result.Insert(insertIndex, item);

                    // Update index lookup
                    indexLookup = result.Select((v, i) => (v, i)).ToDictionary(x => x.v, x => x.i);

                    // Set the new anchor to the just-inserted item to preserve relative order for future elements
                    anchor = item;
                }
            }

            return result;
        }

        /// <summary>
        /// Key scheme: Global.* holds profile settings and is produced only when there is no
        /// filter. Global.PresetN holds preset names by 1-based position.
        /// &lt;CompleteName&gt;.Default.* holds effect settings and enabled child outputs.
        /// &lt;CompleteName&gt;.Preset.&lt;preset name&gt;* holds overridden preset settings.
        /// </summary>
        private List<KeyValuePair<string, string>> FlattenRevision(MotionDevice device, ProfileRevision profileRevision, Type effectFilter)
        {
            var _settings = new JsonSerializerSettings
            {
                ContractResolver = new IgnoreObsoleteContractResolver()
            };

            var list = new List<KeyValuePair<string, string>>();

            if (effectFilter == null)
            {
                var jo = JObject.FromObject(profileRevision.ProfileSettings, JsonSerializer.Create(_settings));
                var td = deserializeToDictionary(jo);
                // Removed so this setting never shows up as a difference.
                td.Remove("ShowRevisionsModule");
                list.AddRange(Flatten("Global", td));
            }



            // Add presets
            for (int i = 0; i < profileRevision.Presets.Count; i++)
            {
                // Presets are keyed by position, so reordering them appears as name changes at
                // each index.
                list.Add(new KeyValuePair<string, string>($"Global.Preset{i + 1}", profileRevision.Presets[i].Name));
            }

            foreach (var item in profileRevision.Effects)
            {
                // keep only the platform values that are currently active
                item.UpdateCurrentPlatform(device);

                // skip unused effects
                if (!item.IsAvailableOnCurrentPlatform)
                {
                    continue;
                }

                // Only a true flag is recorded. When it is false no key exists, so switching it
                // shows the value against "null".
                if (item.SyncWithParentEffect)
                    list.Add(new KeyValuePair<string, string>(item.CompleteName + ".SyncWithParentEffect", item.SyncWithParentEffect.ToString()));

                // The filter needs an exact runtime type match, not a subclass.
                if (effectFilter == null || item.GetType() == effectFilter)
                {
                    var jo = JObject.FromObject(item.SettingsBase, JsonSerializer.Create(_settings));
                    var td = deserializeToDictionary(jo);
                    list.AddRange(Flatten(item.CompleteName + ".Default", td));


                    foreach (var childOutput in item.ChildOutputs)
                    {
                        if (!childOutput.IsAvailableOnCurrentPlatform)
                        {
                            continue;
                        }
                        var childOutputSetting = item.SettingsBase.ChildOuputSettingsStore.FindChildOutputSettings(childOutput);
                        if (childOutputSetting.IsEnabled == true)
                        {
                            // The output key joins MotionTarget and ChildOutputCategory with an
                            // underscore. IsReversed is added only for reversible outputs.
                            list.Add(new KeyValuePair<string, string>(item.CompleteName + ".Default.Output." + childOutput.MotionTarget.ToString()+"_"+childOutput.ChildOutputCategory.ToString(), childOutputSetting.OutputValue.ToString()));
                            if (childOutput.IsReversible)
                            {
                                list.Add(new KeyValuePair<string, string>(item.CompleteName + ".Default.Output." + childOutput.MotionTarget.ToString() + "_" + childOutput.ChildOutputCategory.ToString() + ".IsReversed", childOutputSetting.IsReversed.ToString()));
                            }
                        }
                    }
                }


                // Preset overrides are flattened for every available effect, even one that
                // effectFilter leaves out of the default block.
                var presetSettings = item.GetPresetSettings();
                for (int i = 0; i < profileRevision.Presets.Count; i++)
                {
                    // Lookup is by preset Code, but keys use the preset Name, so two presets
                    // sharing a name produce the same keys and Compare keeps only the first value.
                    var ps = presetSettings.GetValueOrDefault(profileRevision.Presets[i].Code);
                    if (ps != null && ps.Override == true && ps.PresetSettingsBase != null)
                    {
                        var jo = JObject.FromObject(ps.PresetSettingsBase, JsonSerializer.Create(_settings));
                        var td = deserializeToDictionary(jo);
                        list.AddRange(Flatten(item.CompleteName + ".Preset."+profileRevision.Presets[i].Name, td));

                        foreach (var childOutput in item.ChildOutputs)
                        {
                            if (!childOutput.IsAvailableOnCurrentPlatform)
                            {
                                continue;
                            }
                            var childOutputSetting = ps.PresetSettingsBase.ChildOuputSettingsStore.FindChildOutputSettings(childOutput);
                            if (childOutputSetting.IsEnabled == true)
                            {
                                list.Add(new KeyValuePair<string, string>(item.CompleteName + ".Preset." + profileRevision.Presets[i].Name + ".Output" + childOutput.MotionTarget.ToString() + "_" + childOutput.ChildOutputCategory.ToString(), childOutputSetting.OutputValue.ToString()));
                            }
                        }
                    }
                }

            }

            return list;
        }

        /// <summary>
        /// Recurses into nested dictionaries, adding ".key" at each level. Doubles are rounded to 5
        /// decimals before formatting, so 0.1234567 becomes "0.12346". Null values become "null".
        /// Other values, including arrays left as JSON tokens, use their ToString text.
        /// </summary>
        private List<KeyValuePair<string, string>> Flatten(string rootName, Dictionary<string, object> values)
        {
            var list = new List<KeyValuePair<string, string>>();
            foreach (var item in values)
            {
                var nD = item.Value as Dictionary<string, object>;
                if (nD != null)
                {
                    list.AddRange(Flatten(rootName + "." + item.Key, nD));
                }
                else
                {
                    if (item.Value is double)
                    {
                        var rounded = Math.Round((double)item.Value, 5);
                        list.Add(new KeyValuePair<string, string>(rootName + "." + item.Key, $"{rounded}"));
                    }
                    else
                    {
                        list.Add(new KeyValuePair<string, string>(rootName + "." + item.Key, $"{item.Value ?? "null"}"));
                    }

                }
            }

            return list;
        }

        /// <summary>
        /// Converts a JObject to a dictionary and recurses into nested objects so that Flatten sees
        /// Dictionary values. ChildOutputSettings is skipped at every level because FlattenRevision
        /// writes child outputs itself from the settings store.
        /// </summary>
        private Dictionary<string, object> deserializeToDictionary(JObject jo)
        {
            var dictionary = jo.ToObject<Dictionary<string, object>>();

            var result = new Dictionary<string, object>();

            foreach (var entry in dictionary)
            {
                if (entry.Key == "ChildOutputSettings")
                {
                    continue;
                }
                if (entry.Value is JObject childJO)
                {
                    result.Add(entry.Key, deserializeToDictionary(childJO));
                }
                else result.Add(entry.Key, entry.Value);
            }

            return result;
        }
    }
}
