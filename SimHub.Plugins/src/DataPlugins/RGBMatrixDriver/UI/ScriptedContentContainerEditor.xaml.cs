/*
 * Editor code-behind that exposes a Container dependency property, so XAML can bind the
 * ScriptedContentContainer being edited.
 */
using SimHub.Plugins.DataPlugins.RGBDriverCommon.UI;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI
{
    /// <summary>
    /// Logique d'interaction pour ScriptedContentContainerEditor.xaml
    /// </summary>
    public partial class ScriptedContentContainerEditor : UserControl
    {
        public ScriptedContentContainerEditor()
        {
            InitializeComponent();
        }

        public MatrixContainers.ScriptedContentContainer Container
        {
            get => (MatrixContainers.ScriptedContentContainer)GetValue(ContainerProperty);
            set => SetValue(ContainerProperty, value);
        }

        /// <summary>
        /// Registered without metadata, so the default is null and no change callback runs.
        /// </summary>
        public static readonly DependencyProperty ContainerProperty =
    DependencyProperty.Register("Container", typeof(ScriptedContentContainer), typeof(ScriptedContentContainerEditor));

    }
}
