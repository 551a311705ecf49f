/*
 * Finds motion hardware presets, each stored as a subfolder of a relative
 * Motion\MotionHardwarePresets directory with a preset.json and optional logo.png,
 * config.shmotionoutput and profiles tree, and loads them into MotionHardwarePreset objects.
 * GetPresets rewrites a Sample folder, then runs every other folder through LoadPreset, which
 * fills in paths, logo, profile templates and config file, and returns null for presets that are
 * missing, empty, DebugOnly, generic or lack a loadable config. Profile templates live under
 * profiles/<Racing|Flight>/<canonical GUID>/<positive version>/, and only the highest version
 * folder is read. TryGetProfileTemplate looks up one template across preset folders, and
 * TryResolveLegacyPresetSources maps stored source strings back to presets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameReaderCommon;
using static SimHub.Logging;
using Simhub.Plugins.Motion.Settings;
using TaltaZa;

namespace SimHub.Plugins.Motion.MotionPresets;

internal class MotionHardwarePresetsProvider
{
    /// <summary>
    /// Relative path, so it resolves against the process working directory; both loading and
    /// template lookup build paths from it.
    /// </summary>
    private const string PresetsDirectory = @"Motion\MotionHardwarePresets";

    public static List<MotionHardwarePreset> GetPresets()
    {
        // Creates the root folder, so the GetDirectories call below does not fail on a fresh
        // install; the Sample folder it writes is filtered out again by name.
        EnsureSamplePreset();

        // Folders that LoadPreset rejects become null and are dropped before sorting by Brand and
        // then by Name.
        return Directory.GetDirectories(PresetsDirectory)
            .Where(directory => !Path.GetFileName(directory).Equals("Sample", StringComparison.OrdinalIgnoreCase))
            .Select(LoadPreset)
            .Where(preset => preset != null)
            .OrderBy(preset => preset.Brand)
            .ThenBy(preset => preset.Name)
            .ToList();
    }

    private static void EnsureSamplePreset()
    {
        Directory.CreateDirectory(PresetsDirectory);

        var samplePresetDirectory = Path.Combine(PresetsDirectory, "Sample");
        Directory.CreateDirectory(samplePresetDirectory);

        var sample = new MotionHardwarePreset
        {
            Brand = "TestBrand",
            Name = "TestName"
        };

        // Runs on every GetPresets call, so the sample preset.json is written again each time.
        sample.ToJsonFile(Path.Combine(samplePresetDirectory, "preset.json"), false);
    }

    private static MotionHardwarePreset LoadPreset(string presetDirectory)
    {
        var presetFile = Path.Combine(presetDirectory, "preset.json");
        // A folder without preset.json is skipped without any log entry.
        if (!File.Exists(presetFile))
            return null;

        var preset = presetFile.FromJsonFile<MotionHardwarePreset>();
        if (preset == null)
        {
            Current.Error($"Motion preset '{presetFile}' was ignored because it is empty.");
            return null;
        }

        // DebugOnly presets are dropped without a log entry, before any logo, template or config
        // work.
        if (preset.DebugOnly)
            return null;

        preset.SourceFile = presetFile;
        // PresetName is the folder name, not the Name from the JSON; it is the key used by
        // template lookup and by legacy source matching.
        preset.PresetName = Path.GetFileName(presetDirectory);
        LoadPresetLogo(preset, presetDirectory);
        // Templates are read before TryConfigurePreset, so a preset rejected there has still had
        // its profiles tree scanned and its errors logged.
        LoadProfileTemplates(preset, Path.Combine(presetDirectory, "profiles"));

        return TryConfigurePreset(preset, presetDirectory, presetFile) ? preset : null;
    }

    private static void LoadPresetLogo(MotionHardwarePreset preset, string presetDirectory)
    {
        var pictureFile = Path.Combine(presetDirectory, "logo.png");
        if (File.Exists(pictureFile))
            preset.CustomPicture = File.ReadAllBytes(pictureFile);

        if (string.IsNullOrWhiteSpace(preset.ParentPreset))
            return;

        // ParentPreset is taken as the name of a sibling folder under the same presets root.
        var parentPictureFile = Path.Combine(presetDirectory, "..", preset.ParentPreset, "logo.png");
        if (File.Exists(parentPictureFile))
            preset.CustomPicture = File.ReadAllBytes(parentPictureFile);
    }

    private static void LoadProfileTemplates(MotionHardwarePreset preset, string profilesDirectory)
    {
        if (!Directory.Exists(profilesDirectory))
            return;

        var templates = new List<MotionProfileTemplate>();
        foreach (var familyDirectory in Directory.GetDirectories(profilesDirectory))
        {
            // Folders other than Racing or Flight are logged and skipped, and so are their
            // contents.
            if (!TryGetGameFamily(familyDirectory, out var gameFamily))
                continue;
            foreach (var templateDirectory in Directory.GetDirectories(familyDirectory))
            {
                if (!TryGetTemplateId(templateDirectory, out var templateId))
                    continue;
                // LoadLatestProfileTemplate catches its own IO errors and returns null, so one bad
                // template folder does not stop the scan.
                var template = LoadLatestProfileTemplate(templateDirectory, preset.PresetName, gameFamily, templateId);
                if (template != null) templates.Add(template);
            }
        }
        // Example: "2 - Drift" sorts before "10 - Rally" because the prefix is compared as a
        // number, and both come before unnumbered files, which get int.MaxValue and are ordered by
        // profile name ignoring case.
        preset.ProfileTemplates.AddRange(templates
            .OrderBy(template => template.SortOrder)
            .ThenBy(template => template.Profile.Name, StringComparer.OrdinalIgnoreCase));
    }

    internal static bool TryGetProfileTemplate(Guid templateId, GameFamily gameFamily, string preferredSourcePreset, out MotionProfileTemplate template)
    {
        template = null;
        // Only Racing and Flight have template folders, so any other family returns false without
        // touching the disk.
        if (gameFamily != GameFamily.Racing && gameFamily != GameFamily.Flight) return false;
        try
        {
            var presetDirectories = new List<string>();
            // GetFileName equals the input only for a bare folder name, so a value such as "A\B"
            // (which gives "B") is not used as the preferred folder.
            if (!string.IsNullOrWhiteSpace(preferredSourcePreset)
                && Path.GetFileName(preferredSourcePreset) == preferredSourcePreset)
            {
                var preferredDirectory = Path.Combine(PresetsDirectory, preferredSourcePreset);
                if (Directory.Exists(preferredDirectory)) presetDirectories.Add(preferredDirectory);
            }
            // The other folders are appended after the preferred one, skipping it with a
            // case-insensitive path comparison so it is not searched twice.
            if (Directory.Exists(PresetsDirectory))
                presetDirectories.AddRange(Directory.GetDirectories(PresetsDirectory)
                    .Where(directory => !presetDirectories.Contains(directory, StringComparer.OrdinalIgnoreCase)));

            foreach (var presetDirectory in presetDirectories)
            {
                // Builds the same layout LoadProfileTemplates reads; "D" gives the lowercase
                // hyphenated form that TryGetTemplateId requires for folder names.
                var templateDirectory = Path.Combine(
                    presetDirectory,
                    "profiles",
                    gameFamily.ToString(),
                    templateId.ToString("D"));
                if (!Directory.Exists(templateDirectory)) continue;
                template = LoadLatestProfileTemplate(templateDirectory, Path.GetFileName(presetDirectory), gameFamily, templateId);
                // The first folder in search order that yields a template wins, so the preferred
                // preset takes priority over all others.
                if (template != null) return true;
            }
        }
        catch (Exception exception)
        {
            // Any IO failure ends the search; the method then returns false.
            Current.Warn($"Motion profile template {templateId:D} could not be resolved and will be ignored: {exception.Message}");
        }

        return false;
    }

    internal static bool TryResolveLegacyPresetSources(IEnumerable<string> presetSources,
        out List<AppliedMotionHardwarePreset> appliedPresets)
    {
        appliedPresets = null;
        // Rescans the disk, so only presets that pass every LoadPreset check can be matched.
        var presets = GetPresets();
        var matchedPresets = new List<MotionHardwarePreset>();
        // Blank entries are ignored and duplicates are removed ignoring case before matching.
        foreach (var source in presetSources.Where(source => !string.IsNullOrWhiteSpace(source))
                                            .Distinct(StringComparer.OrdinalIgnoreCase))
        {
            var matches = presets.Where(preset => IsPresetSourceMatch(source, preset)).ToList();
            // Each source must match exactly one preset; zero or several matches abort the whole
            // migration with appliedPresets left null.
            if (matches.Count != 1)
            {
                Current.Warn($"Legacy motion preset trace '{source}' could not be resolved unambiguously. " +
                    "Preset tracking migration was skipped.");
                return false;
            }
            // Two sources that point at the same preset (for example its folder name and its
            // preset.json path) add it once, keeping first-seen order, which is the index later
            // passed to IsMovedToSecondary.
            if (!matchedPresets.Any(preset => string.Equals(
                preset.PresetName, matches[0].PresetName, StringComparison.OrdinalIgnoreCase)))
                matchedPresets.Add(matches[0]);
        }

        // Empty when every source was blank; otherwise the combination of matched presets must be
        // accepted by TryCreate.
        if (matchedPresets.Count == 0
            || !MotionHardwarePresetCombinationLayout.TryCreate(matchedPresets, out var layout))
        {
            Current.Warn("Legacy motion preset traces do not form a valid preset combination. " +
                "Preset tracking migration was skipped.");
            return false;
        }

        appliedPresets = matchedPresets.Select((preset, index) => new AppliedMotionHardwarePreset
        {
            PresetName = preset.PresetName,
            Brand = preset.Brand,
            Name = preset.Name,
            UsePrimaryGeometryAsSecondary = layout.IsMovedToSecondary(index),
            Icon = preset.Icon
        }).ToList();
        return true;
    }

    private static bool IsPresetSourceMatch(string source, MotionHardwarePreset preset)
    {
        // Direct match on the folder name or on the stored relative preset.json path, both
        // ignoring case.
        if (string.Equals(source, preset.PresetName, StringComparison.OrdinalIgnoreCase)
            || string.Equals(source, preset.SourceFile, StringComparison.OrdinalIgnoreCase))
            return true;

        try
        {
            // Otherwise treats the source as a path: "...\Foo\preset.json" and "...\Foo\" both
            // reduce to "Foo", which is then compared with PresetName.
            var normalized = source.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (string.Equals(Path.GetFileName(normalized), "preset.json", StringComparison.OrdinalIgnoreCase))
                normalized = Path.GetDirectoryName(normalized);
            return string.Equals(Path.GetFileName(normalized), preset.PresetName, StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            // Path methods can throw on malformed path strings; such a source simply does not
            // match.
            return false;
        }
    }

    private static MotionProfileTemplate LoadLatestProfileTemplate(
        string templateDirectory,
        string sourcePreset,
        GameFamily gameFamily,
        Guid templateId)
    {
        try
        {
            // Only subfolders accepted by TryGetVersion count; others are logged there and left
            // out.
            var versions = new List<(string Path, int Version)>();
            foreach (var candidate in Directory.GetDirectories(templateDirectory))
            {
                if (TryGetVersion(candidate, out var candidateVersion))
                    versions.Add((candidate, candidateVersion));
            }
            if (versions.Count == 0) return null;

            // Versions compare as numbers, so folders 1, 3 and 12 select 12.
            var selected = versions.OrderByDescending(item => item.Version).First();
            if (versions.Count > 1)
                Current.Warn($"Motion profile template directory '{templateDirectory}' contains multiple versions. Only latest version {selected.Version} will be used.");
            // If the chosen version has no profile file or several, the result is null; it does
            // not fall back to a lower version.
            return LoadProfileTemplate(selected.Path, sourcePreset, gameFamily, templateId, selected.Version);
        }
        catch (Exception exception)
        {
            Current.Warn($"Motion profile template directory '{templateDirectory}' could not be read and will be ignored: {exception.Message}");
            return null;
        }
    }

    private static bool TryGetGameFamily(string familyDirectory, out GameFamily gameFamily)
    {
        // Parsing ignores case, so "racing" is accepted as well as "Racing".
        if (Enum.TryParse(Path.GetFileName(familyDirectory), true, out gameFamily))
        {
            if (gameFamily == GameFamily.Racing || gameFamily == GameFamily.Flight) return true;
        }
        Current.Error($"Motion profile template family directory '{familyDirectory}' was ignored. Expected 'Racing' or 'Flight'.");
        return false;
    }

    private static bool TryGetTemplateId(string templateDirectory, out Guid templateId)
    {
        var folderName = Path.GetFileName(templateDirectory);
        // The round trip through ToString("D") accepts only the lowercase hyphenated form, so
        // braced or uppercase GUID folder names are rejected.
        if (Guid.TryParse(folderName, out templateId) && templateId.ToString("D") == folderName)
            return true;
        Current.Error($"Motion profile template directory '{templateDirectory}' was ignored. Expected a GUID in canonical format.");
        return false;
    }

    private static bool TryGetVersion(string versionDirectory, out int version)
    {
        var folderName = Path.GetFileName(versionDirectory);
        // "007" parses to 7 but fails the round trip; "0" and negative numbers fail the positive
        // check.
        if (int.TryParse(folderName, out version) && version > 0 && version.ToString() == folderName)
            return true;
        Current.Error($"Motion profile template version directory '{versionDirectory}' was ignored. Expected a positive integer without leading zeros.");
        return false;
    }

    private static MotionProfileTemplate LoadProfileTemplate(
        string versionDirectory,
        string sourcePreset,
        GameFamily gameFamily,
        Guid templateId,
        int version)
    {
        // Only files directly in the version folder are considered; an empty folder returns null
        // without a log entry.
        var profileFiles = Directory.GetFiles(versionDirectory, "*.shmotionprofile", SearchOption.TopDirectoryOnly);
        if (profileFiles.Length == 0) return null;
        if (profileFiles.Length > 1)
        {
            Current.Error($"Motion profile template directory '{versionDirectory}' was ignored because it contains {profileFiles.Length} .shmotionprofile files instead of exactly one.");
            return null;
        }

        var profileFile = profileFiles[0];
        try
        {
            var profile = profileFile.FromJsonFile<MotionEffectsProfile>();
            if (profile == null)
            {
                Current.Error($"Motion profile template '{profileFile}' was ignored because it is empty.");
                return null;
            }

            // The family comes from the folder the template sits in and overrides whatever the
            // file contained.
            profile.TargetGameFamily = gameFamily;

            return new MotionProfileTemplate
            {
                TemplateId = templateId,
                Version = version,
                SourcePreset = sourcePreset,
                Profile = profile,
                SortOrder = GetProfileTemplateSortOrder(profileFile)
            };
        }
        catch (Exception exception)
        {
            // Logs the full exception text, not only the message as the warnings above do.
            Current.Error($"Motion profile template '{profileFile}' could not be loaded: {exception}");
            return null;
        }
    }

    private static int GetProfileTemplateSortOrder(string profileFile)
    {
        // Example: "3 - Rally.shmotionprofile" gives "3 - Rally", separator at index 1, prefix
        // "3", order 3; "Rally", " - x" or "0 - x" give int.MaxValue.
        var profileName = Path.GetFileNameWithoutExtension(profileFile);
        var separatorIndex = profileName.IndexOf(" - ", StringComparison.Ordinal);
        if (separatorIndex <= 0) return int.MaxValue;

        return int.TryParse(profileName.Substring(0, separatorIndex), out var sortOrder) && sortOrder > 0
            ? sortOrder
            : int.MaxValue;
    }

    private static bool TryConfigurePreset(MotionHardwarePreset preset, string presetDirectory, string presetFile)
    {
        // Generic presets are never listed, whatever files their folder holds.
        if (preset.IsGenericPreset)
            return false;

        // The preset's own config file takes precedence; the parent folder is only tried when it
        // is absent.
        var configFile = Path.Combine(presetDirectory, "config.shmotionoutput");
        if (File.Exists(configFile))
            preset.ConfigFile = configFile;
        else if (!string.IsNullOrWhiteSpace(preset.ParentPreset))
        {
            var parentConfigFile = Path.Combine(presetDirectory, "..", preset.ParentPreset, "config.shmotionoutput");
            if (File.Exists(parentConfigFile))
                preset.ConfigFile = parentConfigFile;
        }

        // With no config file in the preset or its parent the preset is dropped without a log
        // entry.
        if (preset.ConfigFile == null)
            return false;

        // The final check; when it fails its error text is logged and the preset is dropped.
        if (preset.TryEnsureCompatibilityInfo(out var configurationError))
            return true;

        Current.Error($"Motion preset '{presetFile}' was ignored because its configuration could not be loaded: {configurationError}");
        return false;
    }
}
