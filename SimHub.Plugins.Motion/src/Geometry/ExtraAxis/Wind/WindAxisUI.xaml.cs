/*
 * Code-behind for the wind settings view, holding the WindAxisBase it edits in a dependency
 * property that WindAxisBase.SettingsControl sets on each new instance.
 */
namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Wind
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for WindAxisUI.xaml
    /// </summary>
    public partial class WindAxisUI : UserControl
    {
        public WindAxisUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Typed as the base class, so one view serves the center, left/right and triple variants.
        /// </summary>
        public static readonly DependencyProperty WindAxisBaseProperty =
        DependencyProperty.Register(nameof(WindAxisBase), typeof(WindAxisBase), typeof(WindAxisUI));
        public WindAxisBase WindAxisBase
        {
            get { return (WindAxisBase)GetValue(WindAxisBaseProperty); }
            set { SetValue(WindAxisBaseProperty, value); }
        }


    }
}
