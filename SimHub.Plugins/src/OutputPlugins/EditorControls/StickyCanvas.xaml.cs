/*
 * A WPF user control whose XAML child content goes into InnerContent. It also exposes vertical and
 * horizontal sticky alignment dependency properties that share one change callback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SimHub.Plugins.OutputPlugins.EditorControls;

/// <summary>
/// StickyCanvas.xaml 的交互逻辑
/// </summary>
[ContentProperty("InnerContent")]
public partial class StickyCanvas : UserControl
{
    /// <summary>
    /// Because of the ContentProperty attribute, content written between the control's tags in XAML
    /// is assigned to this property.
    /// </summary>
    public static readonly DependencyProperty InnerContentProperty = DependencyProperty.Register(nameof(InnerContent), typeof(object), typeof(StickyCanvas));
    /// <summary>
    /// Defaults to Top.
    /// </summary>
    public static readonly DependencyProperty StickyVerticalAlignmentProperty = DependencyProperty.Register(nameof(StickyVerticalAlignment), typeof(VerticalAlignment), typeof(StickyCanvas), new PropertyMetadata(VerticalAlignment.Top, new PropertyChangedCallback(onchange)));
    /// <summary>
    /// Defaults to Center.
    /// </summary>
    public static readonly DependencyProperty StickyhorizontalAlignmentProperty = DependencyProperty.Register(nameof(StickyhorizontalAlignment), typeof(HorizontalAlignment), typeof(StickyCanvas), new PropertyMetadata(HorizontalAlignment.Center, new PropertyChangedCallback(onchange)));

    public VerticalAlignment StickyVerticalAlignment
    {
        get => (VerticalAlignment)GetValue(StickyVerticalAlignmentProperty);
        set => SetValue(StickyVerticalAlignmentProperty, value);
    }

    public HorizontalAlignment StickyhorizontalAlignment
    {
        get => (HorizontalAlignment)GetValue(StickyhorizontalAlignmentProperty);
        set => SetValue(StickyhorizontalAlignmentProperty, value);
    }

    public object InnerContent
    {
        get => GetValue(InnerContentProperty);
        set => SetValue(InnerContentProperty, value);
    }

    public StickyCanvas()
    {
        this.InitializeComponent();
    }

    private static void onchange(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }
}
