/*
 * Holds a visual-tree helper and a control that draws one LED capture area. FindVisualParent
 * climbs parents recursively and returns the nearest ancestor of type T, or null once it reaches
 * the root; the starting element itself is never tested. LedArea exposes its CaptureArea, a corner
 * toggle and a background brush as dependency properties, plus its XAML-named corner and box
 * elements as read-only UIElements.
 */
using SimHub.Plugins.SimuLight.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimHub.Plugins.SimuLight.UI;

#region Utils
public static class UIHelper
{
    //Main thing that allows to find visual parent of the component
    public static T FindVisualParent<T>(this DependencyObject child) where T : DependencyObject
    {
        var parent = VisualTreeHelper.GetParent(child);
        if (parent == null) return null;

        var parentT = parent as T;
        return parentT ?? FindVisualParent<T>(parent);
    }
}
#endregion

public partial class LedArea : UserControl
{
    /// <summary>
    /// Alpha 153 of 255 gives black at 60 percent opacity, and this single brush instance is the
    /// shared default for every LedArea.
    /// </summary>
    public static readonly DependencyProperty DefaultBackGroundProperty = DependencyProperty.Register("DefaultBackGround", typeof(Brush), typeof(LedArea), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(153, 0, 0, 0))));
    public static readonly DependencyProperty CaptureAreaProperty = DependencyProperty.Register(nameof(CaptureArea), typeof(CaptureArea), typeof(LedArea), new PropertyMetadata(default));
    public static readonly DependencyProperty ShowCornerProperty = DependencyProperty.Register(nameof(ShowCorner), typeof(bool), typeof(LedArea), new PropertyMetadata(default(bool)));

    public LedArea()
    {
        InitializeComponent();
    }

    public Brush DefaultBackGround
    {
        get => (Brush)GetValue(DefaultBackGroundProperty);
        set => SetValue(DefaultBackGroundProperty, value);
    }

    public CaptureArea CaptureArea
    {
        get => (CaptureArea)GetValue(CaptureAreaProperty);
        set => SetValue(CaptureAreaProperty, value);
    }

    public bool ShowCorner
    {
        get => (bool)GetValue(ShowCornerProperty);
        set => SetValue(ShowCornerProperty, value);
    }

    public UIElement Corner => corner;
    public UIElement Box => box;
}
