/*
 * UserControl that loads its XAML layout and exposes a ScriptedContentContainer through a bindable
 * Container property, with no other logic.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers;

using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI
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

        /// <summary>
        /// Defaults to null and has no change callback, so the value is only stored for bindings to
        /// read.
        /// </summary>
        public static readonly DependencyProperty ContainerProperty = DependencyProperty.Register("Container", typeof(ScriptedContentContainer), typeof(ScriptedContentContainerEditor), new PropertyMetadata(null));

        public ScriptedContentContainer Container
        {
            get { return (ScriptedContentContainer)GetValue(ContainerProperty); }
            set { SetValue(ContainerProperty, value); }
        }

    }
}
