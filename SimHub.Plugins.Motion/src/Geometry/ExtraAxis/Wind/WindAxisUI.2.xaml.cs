/*
 * WPF view for the wind settings. WindAxisBase.SettingsControl gives it its geometry through the
 * WindAxisBase dependency property.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Wind;

public partial class WindAxisUI : UserControl
{
    public static readonly DependencyProperty WindAxisBaseProperty =
        DependencyProperty.Register("WindAxisBase", typeof(WindAxisBase), typeof(WindAxisUI));

    public WindAxisUI() => InitializeComponent();

    public WindAxisBase WindAxisBase
    {
        get => (WindAxisBase)GetValue(WindAxisBaseProperty);
        set => SetValue(WindAxisBaseProperty, value);
    }
}
