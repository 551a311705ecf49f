/*
 * Range-based motion effects get a settings panel bound directly to the effect, fixed input and
 * output titles, and a range label built by their settings. When the active preset changes, the
 * effect raises a change notification for `SimpleRangeEffectSettings`, so bound UI reads the new
 * preset's settings.
 */
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations;
using SimHub.Plugins.Motion.Effects.Implementations.UI;

namespace SimHub.Plugins.Motion.Effects.Base;

public abstract class SimpleRangeEffect<T> : MotionEffectBase<T>, ISimpleRangeEffect
    where T : SimpleRangeEffectSettings, new()
{
    public override Control SettingsControl => new SimpleRangeEffectUI { SimpleRangeEffect = this };
    public string InputUnitTitle => "Input limit";
    public string OutputUnitTitle => "Motion output";
    protected virtual bool ApplyRange => true;
    public override string RangeLabel => Settings.GetRangeLabel();
    protected override void OnActivePresetChanged()
    {
        base.OnActivePresetChanged();
        // The base handler runs first, so the notification goes out after the preset switch is
        // handled.
        RaisePropertyChanged(this, nameof(SimpleRangeEffectSettings));
    }
    public SimpleRangeEffectSettings SimpleRangeEffectSettings => Settings;
}
