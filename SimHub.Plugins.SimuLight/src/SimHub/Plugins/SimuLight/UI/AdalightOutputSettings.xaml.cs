/*
 * User control with no code-behind logic beyond loading its XAML components when it is
 * constructed.
 */
using SimHub.Plugins.SimuLight.Models;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.SimuLight.UI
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
