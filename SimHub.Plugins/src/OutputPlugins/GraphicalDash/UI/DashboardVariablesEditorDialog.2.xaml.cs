/*
 * Wraps widget variable editing in a dialog content page. It carries two bindable inputs: a
 * variables container that holds the variables being edited, and a path string for extra
 * JavaScript extensions. The constructor turns on the OK button and sets the title, and the caller
 * is expected to assign both properties before the dialog is shown.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public partial class DashboardVariablesEditorDialog : SimHub.Plugins.UI.SHDialogContentBase
    {
        public DashboardVariablesEditorDialog()
        {
            InitializeComponent();

            this.ShowOk = true;
            this.Title = "Widgets variables";
        }

        /// <summary>
        /// A plain string that defaults to null. Nothing in this class reads it, so it only passes
        /// the path on to whatever the markup binds to it.
        /// </summary>
        public static readonly DependencyProperty ExtraJavascriptsExtensionsDirectoryProperty =
        DependencyProperty.Register("ExtraJavascriptsExtensionsDirectory", typeof(string), typeof(DashboardVariablesEditorDialog), new PropertyMetadata(null));
        public string ExtraJavascriptsExtensionsDirectory
        {
            get
            {
                return (string)GetValue(ExtraJavascriptsExtensionsDirectoryProperty);
            }
            set
            {
                SetValue(ExtraJavascriptsExtensionsDirectoryProperty, value);
            }
        }

        /// <summary>
        /// The container is taken as an interface, so any model that implements IVariablesContainer
        /// can be edited, and it defaults to null.
        /// </summary>
        public static readonly DependencyProperty VariablesContainerProperty =
        DependencyProperty.Register("VariablesContainer", typeof(SimHub.Plugins.OutputPlugins.GraphicalDash.Models.IVariablesContainer), typeof(DashboardVariablesEditorDialog), new PropertyMetadata(null));
        public SimHub.Plugins.OutputPlugins.GraphicalDash.Models.IVariablesContainer VariablesContainer
        {
            get { return (SimHub.Plugins.OutputPlugins.GraphicalDash.Models.IVariablesContainer)GetValue(VariablesContainerProperty); }
            set { SetValue(VariablesContainerProperty, value); }
        }
    }
}
