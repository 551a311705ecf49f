/*
 * Content control whose look comes entirely from the default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles;

public class SHSafeClickZone : ContentControl
{
    static SHSafeClickZone()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SHSafeClickZone),
                new FrameworkPropertyMetadata(typeof(SHSafeClickZone)));
    }
    /// <summary>
    /// Only defers to the base; no template parts are looked up.
    /// </summary>
    public override void OnApplyTemplate() {
        base.OnApplyTemplate();
    }
}
