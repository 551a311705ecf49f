/*
 * Dialog content for editing widget variables. It exposes a variables container and a directory
 * path for extra JavaScript extensions as bindable properties, and configures the dialog shell to
 * show an OK button with a fixed title.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public partial class DashboardVariablesEditorDialog  : SHDialogContentBase
    {
        public DashboardVariablesEditorDialog()
        {
            InitializeComponent();

            // Set after InitializeComponent, so these replace any value the markup gave the same
            // properties.
            ShowOk = true;
            Title = "Widgets variables";
        }

        /// <summary>
        /// Defaults to null; whatever the dialog markup binds to this has nothing to edit until a
        /// caller assigns a container.
        /// </summary>
        public static readonly DependencyProperty VariablesContainerProperty = DependencyProperty.Register(
             nameof(VariablesContainer), typeof(IVariablesContainer), typeof(DashboardVariablesEditorDialog), new PropertyMetadata(null));

        /// <summary>
        /// A plain path string, null by default, handed to the dialog content through binding.
        /// </summary>
        public static readonly DependencyProperty ExtraJavascriptsExtensionsDirectoryProperty = DependencyProperty.Register(
            nameof(ExtraJavascriptsExtensionsDirectory), typeof(string), typeof(DashboardVariablesEditorDialog), new PropertyMetadata(null));




        /// <summary>
        /// Variables editor
        /// </summary>
        public IVariablesContainer VariablesContainer
        {
            get { return (IVariablesContainer)GetValue(VariablesContainerProperty); }
            set { SetValue(VariablesContainerProperty, value); }
        }

        public string ExtraJavascriptsExtensionsDirectory
        {
            get { return (string)GetValue(ExtraJavascriptsExtensionsDirectoryProperty); }
            set { SetValue(ExtraJavascriptsExtensionsDirectoryProperty, value); }
        }


    }
}
