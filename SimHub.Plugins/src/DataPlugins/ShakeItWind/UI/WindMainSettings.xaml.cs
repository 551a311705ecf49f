/*
 * User control that exposes a WindSettingsBase as a dependency property, so markup can bind a
 * settings object into it.
 */
using SimHub.Plugins.DataPlugins.ShakeItWind.Settings;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.UI
{
    public partial class WindMainSettings : UserControl
    {
        public WindMainSettings()
        {
            InitializeComponent();
        }
        
        public WindSettingsBase WindSettingsBase
        {
            get { return (WindSettingsBase)GetValue(WindSettingsBaseProperty); }
            set { SetValue(WindSettingsBaseProperty, value); }
        }
        /// <summary>
        /// Registered with a null default and no change callback, so a new value runs no code here.
        /// </summary>
        public static readonly DependencyProperty WindSettingsBaseProperty =
            DependencyProperty.Register(nameof(WindSettingsBase), typeof(WindSettingsBase), typeof(WindMainSettings), new PropertyMetadata(null));
    }
}
