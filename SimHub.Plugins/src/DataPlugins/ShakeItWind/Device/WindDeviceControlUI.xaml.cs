/*
 * Controls page for a wind device. WindDevice is a dependency property so the XAML can bind to it,
 * and WindDevice.GetSettingsControls assigns it when building the page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Device
{
    public partial class WindDeviceControlUI : UserControl
    {
        public WindDeviceControlUI()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Null until assigned, per the metadata default.
        /// </summary>
        public WindDevice WindDevice
        {
            get { return (WindDevice)GetValue(WindDeviceProperty); }
            set { SetValue(WindDeviceProperty, value); }
        }


        #region DependencyProperties
        // Using a DependencyProperty as the backing store for WindDevice.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WindDeviceProperty =
            DependencyProperty.Register("WindDevice", typeof(WindDevice), typeof(WindDeviceControlUI), new PropertyMetadata(null));

        #endregion
    }
}
