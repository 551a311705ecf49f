/*
 * Content control that exposes a Font Awesome icon kind from the MahApps pack, a brush and a size
 * as dependency properties for its default style to use. The class holds no logic, so the style
 * keyed to this type decides how the icon and the content are laid out.
 */
using MahApps.Metro.IconPacks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimHub.Plugins.Styles;

public class SHFAIconContentControl : ContentControl
{
    /// <summary>
    /// Black is the value used when no brush is set, bound or styled.
    /// </summary>
    public static readonly DependencyProperty IconBrushProperty = DependencyProperty.Register(nameof(IconBrush), typeof(Brush), typeof(SHFAIconContentControl), new PropertyMetadata(Brushes.Black));

    public Brush IconBrush
    {
        get => (Brush)GetValue(IconBrushProperty);
        set => SetValue(IconBrushProperty, value);
    }

    /// <summary>
    /// Icon size defaults to 16 device-independent units.
    /// </summary>
    public static readonly DependencyProperty IconSizeProperty = DependencyProperty.Register(nameof(IconSize), typeof(double), typeof(SHFAIconContentControl), new PropertyMetadata(16.0));

    public double IconSize
    {
        get => (double)GetValue(IconSizeProperty);
        set => SetValue(IconSizeProperty, value);
    }

    static SHFAIconContentControl()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SHFAIconContentControl),
                new FrameworkPropertyMetadata(typeof(SHFAIconContentControl)));
    }

    /// <summary>
    /// Registered by its literal name, which must match the CLR property; the default None means no
    /// icon kind is chosen.
    /// </summary>
    public static readonly DependencyProperty KindProperty =
        DependencyProperty.Register("Kind", typeof(PackIconFontAwesomeKind), typeof(SHFAIconContentControl), new PropertyMetadata(PackIconFontAwesomeKind.None));

    public PackIconFontAwesomeKind Kind
    {
        get => (PackIconFontAwesomeKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

}
