/*
 * Content control that exposes a Material icon kind from the MahApps pack, a brush and a size as
 * dependency properties for its default style to use. The class holds no logic, so the style keyed
 * to this type decides how the icon and the content are laid out.
 */
using MahApps.Metro.IconPacks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimHub.Plugins.Styles;

public class SHMaterialIconContentControl : ContentControl
{
    /// <summary>
    /// Black is the value used when no brush is set, bound or styled.
    /// </summary>
    public static readonly DependencyProperty IconBrushProperty = DependencyProperty.Register(nameof(IconBrush), typeof(Brush), typeof(SHMaterialIconContentControl), new PropertyMetadata(Brushes.Black));

    public Brush IconBrush
    {
        get => (Brush)GetValue(IconBrushProperty);
        set => SetValue(IconBrushProperty, value);
    }

    /// <summary>
    /// Icon size defaults to 16 device-independent units.
    /// </summary>
    public static readonly DependencyProperty IconSizeProperty = DependencyProperty.Register(nameof(IconSize), typeof(double), typeof(SHMaterialIconContentControl), new PropertyMetadata(16.0));

    public double IconSize
    {
        get => (double)GetValue(IconSizeProperty);
        set => SetValue(IconSizeProperty, value);
    }

    static SHMaterialIconContentControl()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SHMaterialIconContentControl),
                new FrameworkPropertyMetadata(typeof(SHMaterialIconContentControl)));
    }

    /// <summary>
    /// Registered by its literal name, which must match the CLR property; the default None means no
    /// icon kind is chosen.
    /// </summary>
    public static readonly DependencyProperty KindProperty =
        DependencyProperty.Register("Kind", typeof(PackIconMaterialKind), typeof(SHMaterialIconContentControl), new PropertyMetadata(PackIconMaterialKind.None));

    public PackIconMaterialKind Kind
    {
        get => (PackIconMaterialKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

}
