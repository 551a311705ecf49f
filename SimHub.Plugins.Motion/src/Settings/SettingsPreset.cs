/*
 * Pairs a set of effect settings with an Override flag. The abstract base exposes the settings as
 * MotionEffectSettingsBase to code that does not know the concrete type, and the generic subclass
 * holds the typed instance.
 */
namespace Simhub.Plugins.Motion.Settings;

using JetBrains.Annotations;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Effects.Base.Settings;

public abstract class SettingsPreset
{
    public bool Override { get; set; }

    /// <summary>
    /// Newtonsoft.Json's ShouldSerialize naming rule: PresetSettings is written only while Override
    /// is true.
    /// </summary>
    [UsedImplicitly]
    public bool ShouldSerializePresetSettings() => Override;

    [JsonIgnore]
    public abstract MotionEffectSettingsBase PresetSettingsBase { get; }
}

public class SettingsPreset<TSettings> : SettingsPreset where TSettings : MotionEffectSettingsBase, new()
{
    /// <summary>
    /// Null until assigned, despite the non-null annotation.
    /// </summary>
    public TSettings PresetSettings { get; set; } = default!;

    [JsonIgnore]
    public override MotionEffectSettingsBase PresetSettingsBase => PresetSettings;
}
