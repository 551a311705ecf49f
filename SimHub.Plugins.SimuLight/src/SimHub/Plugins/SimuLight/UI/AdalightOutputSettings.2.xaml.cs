/*
 * Code-behind for the Adalight output settings user control; its constructor only loads the
 * XAML-defined component and adds no logic of its own.
 */
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Simhub.Plugins.SimuLight.UI
{
    /// <summary>
    /// Interaction logic for AdalightOutputSettings.xaml
    /// </summary>
    public partial class AdalightOutputSettings : UserControl
    {
        public AdalightOutputSettings()
        {
            InitializeComponent();

        }




    }
}
