/*
 * Builds the list of motion hardware presets from the subfolders of Motion\MotionHardwarePresets.
 * Each folder with a preset.json is deserialized into a MotionHardwarePreset, which gets an
 * optional logo.png and a config.shmotionoutput. When a folder lacks its own files, they can come
 * from a sibling folder named by ParentPreset. Only non-generic presets that end up with a config
 * file are returned, sorted by brand and then by name. A returned preset then decodes its icon
 * from the picture bytes and loads its output settings from the config path the provider set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

using Newtonsoft.Json;

using Simhub.Plugins.Motion.Settings;

using SimHub.Logging;

using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.MotionPresets
{
    public class MotionHardwarePreset
    {
        public string Name { get; set; }
        public string Brand { get; set; }
        public string Comment { get; set; }
        public string ParentPreset { get; set; }
        public bool IsGenericPreset { get; set; }

        /// <summary>
        /// Icon that can be accessed by UI
        /// </summary>
        [JsonIgnore]
        public virtual BitmapImage Icon
        {
            get
            {
                // The image is decoded again on every get; a decode failure is logged and yields
                // null, so the caller gets no icon instead of an exception.
                if (CustomPicture != null)
                {
                    try
                    {
                        return CustomPicture.ByteToImage();
                    }
                    catch (Exception e)
                    {
                        Current.Error(e);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Actual preset name
        /// </summary>
        [JsonIgnore]
        public string PresetName { get; internal set; }

        /// <summary>
        /// Full path to preset.json
        /// </summary>
        [JsonIgnore]
        public string SourceFile { get; internal set; }

        /// <summary>
        /// Custom picture content for the preset
        /// </summary>
        [JsonIgnore]
        public byte[] CustomPicture { get; set; }

        /// <summary>
        /// Full path to config.shmotionoutput
        /// </summary>
        [JsonIgnore]
        public string ConfigFile { get; internal set; }

        internal MotionOutputSettings GetSettings()
        {
            // ConfigFile is only filled in by GetPresets, so this must be called on presets that
            // come from that list.
            return ConfigFile.FromJsonFile<MotionOutputSettings>();
        }
    }

    internal class MotionHardwarePresetsProvider
    {
        public static List<MotionHardwarePreset> GetPresets()
        {
            List<MotionHardwarePreset> motionHardwarePresets = new List<MotionHardwarePreset>();
            // CreateDirectory does nothing if the folder already exists, so the scan below always
            // has a root to enumerate.
            Directory.CreateDirectory(@"Motion\MotionHardwarePresets");

            Directory.CreateDirectory(@"Motion\MotionHardwarePresets\Sample");
            // The sample preset is rewritten on every call, replacing any edits to it, and the
            // loop skips it, so it is never listed.
            new MotionHardwarePreset { Brand = "TestBrand", Name = "TestName" }
                                   .ToJsonFile(@"Motion\MotionHardwarePresets\Sample\preset.json");

            foreach (string dir in Directory.GetDirectories(@"Motion\MotionHardwarePresets"))
            {
                if (Path.GetFileName(dir).Equals("Sample", StringComparison.OrdinalIgnoreCase))
                    continue;

                string presetFile = Path.Combine(dir, "preset.json");
                string settingsFile = Path.Combine(dir, "config.shmotionoutput");
                string pictureFile = Path.Combine(dir, "logo.png");

                if (File.Exists(presetFile))
                {
                    MotionHardwarePreset preset = presetFile.FromJsonFile<MotionHardwarePreset>();
                    // A file that deserializes to null is ignored rather than added as an empty
                    // preset.
                    if (preset == null) continue;
                    preset.SourceFile = presetFile;
                    // On a directory path this gives the folder name with any text after its last
                    // dot removed, e.g. "Rig.V2" becomes "Rig".
                    preset.PresetName = Path.GetFileNameWithoutExtension(dir);
                    if (File.Exists(pictureFile)) preset.CustomPicture = File.ReadAllBytes(pictureFile);

                    // The parent is a sibling folder reached through "..". Its logo, if present,
                    // replaces the folder's own logo.
                    if (preset.ParentPreset != null)
                    {
                        pictureFile = Path.Combine(dir, @"..", preset.ParentPreset, "logo.png");
                        if (File.Exists(pictureFile)) preset.CustomPicture = File.ReadAllBytes(pictureFile);
                    }

                    // Generic presets are never added to the result.
                    if (!preset.IsGenericPreset)
                    {
                        // The folder's own config takes priority; the parent's config is only
                        // tried when it is missing.
                        if (File.Exists(settingsFile))
                        {
                            preset.ConfigFile = settingsFile;
                            motionHardwarePresets.Add(preset);
                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(preset.ParentPreset))
                            {
                                settingsFile = Path.Combine(dir, @".." ,preset.ParentPreset, "config.shmotionoutput");
                                if (File.Exists(settingsFile))
                                {
                                    preset.ConfigFile = settingsFile;
                                    motionHardwarePresets.Add(preset);
                                }
                            }
                        }
                    }
                }
            }

            // The default string comparer sorts a null Brand or Name before any text.
            return motionHardwarePresets.OrderBy(i => i.Brand)
                                        .ThenBy(i => i.Name)
                                        .ToList();
        }
    }
}
