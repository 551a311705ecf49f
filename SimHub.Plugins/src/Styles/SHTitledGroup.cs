/*
 * Templated group with a title, an optional description, a body and extra header content on the
 * right, all arranged by its default style. Body and RightHeaderContent are object properties that
 * the control adds to its logical tree. Their shared change callback moves the old value out of
 * the tree and the new value in, and LogicalChildren lists them after the base children. This
 * keeps inherited values and resource lookup flowing from this control into elements placed in
 * those properties.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SimHub.Plugins.Styles;

/// <summary>
/// Markup written directly inside the element goes to Body.
/// </summary>
[ContentProperty("Body")]
public class SHTitledGroup : Control
{
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(SHTitledGroup),
            new PropertyMetadata(null));

    public static readonly DependencyProperty DescriptionProperty =
        DependencyProperty.Register(nameof(Description), typeof(string), typeof(SHTitledGroup),
            new PropertyMetadata(null));

    public static readonly DependencyProperty BodyProperty =
        DependencyProperty.Register(nameof(Body), typeof(object), typeof(SHTitledGroup),
            new PropertyMetadata(null, OnContentChanged));

    public static readonly DependencyProperty RightHeaderContentProperty =
        DependencyProperty.Register(nameof(RightHeaderContent), typeof(object), typeof(SHTitledGroup),
            new PropertyMetadata(null, OnContentChanged));

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }

    public object Body
    {
        get => GetValue(BodyProperty);
        set => SetValue(BodyProperty, value);
    }

    public object RightHeaderContent
    {
        get => GetValue(RightHeaderContentProperty);
        set => SetValue(RightHeaderContentProperty, value);
    }

    static SHTitledGroup()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SHTitledGroup),
            new FrameworkPropertyMetadata(typeof(SHTitledGroup)));
    }

    private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (SHTitledGroup)d;

        // A null old value has nothing to detach, so it is skipped.
        if (e.OldValue != null)
            control.RemoveLogicalChild(e.OldValue);

        control.AddLogicalChild(e.NewValue);
    }

    protected override IEnumerator LogicalChildren
    {
        get
        {
            var baseEnumerator = base.LogicalChildren;
            // The base enumerator may be null, and the null-conditional then ends the loop at
            // once.
            while (baseEnumerator?.MoveNext() ?? false)
                yield return baseEnumerator.Current;

            // Null properties are left out, so the enumeration lists only children that were
            // actually added.
            if (Body != null)
                yield return Body;

            if (RightHeaderContent != null)
                yield return RightHeaderContent;
        }
    }
}
