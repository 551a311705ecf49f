/*
 * Carries up to six untyped values, Argument1 through Argument6, for the template of its default
 * style to bind to. Each argument defaults to null and has no change callback, so the control
 * never reacts to them itself. What each argument means is decided only by the template that reads
 * it.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles;

public class SHTemplatedPlaceholder : Control
{
    static SHTemplatedPlaceholder()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SHTemplatedPlaceholder),
                new FrameworkPropertyMetadata(typeof(SHTemplatedPlaceholder)));
    }

    /// <summary>
    /// Registered under a literal name that must stay identical to the CLR property, or XAML
    /// bindings to Argument1 will not resolve.
    /// </summary>
    public static readonly DependencyProperty Argument1Property =
        DependencyProperty.Register("Argument1", typeof(object), typeof(SHTemplatedPlaceholder), new PropertyMetadata(null));

    public object Argument1
    {
        get => GetValue(Argument1Property);
        set => SetValue(Argument1Property, value);
    }

    /// <summary>
    /// Same pattern as Argument1: typed as object with a null default, so the template must cope
    /// with an unset value.
    /// </summary>
    public static readonly DependencyProperty Argument2Property =
    DependencyProperty.Register("Argument2", typeof(object), typeof(SHTemplatedPlaceholder), new PropertyMetadata(null));

    public object Argument2
    {
        get => GetValue(Argument2Property);
        set => SetValue(Argument2Property, value);
    }

    public static readonly DependencyProperty Argument3Property =
    DependencyProperty.Register("Argument3", typeof(object), typeof(SHTemplatedPlaceholder), new PropertyMetadata(null));

    public object Argument3
    {
        get => GetValue(Argument3Property);
        set => SetValue(Argument3Property, value);
    }
    /// <summary>
    /// Fourth slot, registered the same way; its literal name must match the property.
    /// </summary>
    public static readonly DependencyProperty Argument4Property =
    DependencyProperty.Register("Argument4", typeof(object), typeof(SHTemplatedPlaceholder), new PropertyMetadata(null));

    public object Argument4
    {
        get => GetValue(Argument4Property);
        set => SetValue(Argument4Property, value);
    }
    /// <summary>
    /// Fifth slot, registered the same way; its literal name must match the property.
    /// </summary>
    public static readonly DependencyProperty Argument5Property =
    DependencyProperty.Register("Argument5", typeof(object), typeof(SHTemplatedPlaceholder), new PropertyMetadata(null));

    public object Argument5
    {
        get => GetValue(Argument5Property);
        set => SetValue(Argument5Property, value);
    }
    /// <summary>
    /// Sixth and last slot; templates needing more values have no further argument to use.
    /// </summary>
    public static readonly DependencyProperty Argument6Property =
    DependencyProperty.Register("Argument6", typeof(object), typeof(SHTemplatedPlaceholder), new PropertyMetadata(null));

    public object Argument6
    {
        get => GetValue(Argument6Property);
        set => SetValue(Argument6Property, value);
    }
}
