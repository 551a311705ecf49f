/*
 * Asks how imported controllers, given in Outputs, should be merged with the existing ones. Both
 * action buttons close with OK and differ only in the AppendControllers flag they set. Cancel
 * leaves AppendControllers at its default of false, so only DialogResult tells a cancel apart from
 * a replace.
 */
using MahApps.Metro.Controls;
using Microsoft.Win32;
using SimHub.Plugins.FileDialogs;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System.Collections.Generic;
using System.Windows;

namespace SimHub.Plugins.Motion.UI
{
    public partial class OutputsImportDialog : SHDialogContentBase
    {
        /// <summary>
        /// Defaults to false, so replace is the answer when no button sets it.
        /// </summary>
        public static readonly new DependencyProperty AppendControllersProperty =
            DependencyProperty.Register(nameof(AppendControllers), typeof(bool), typeof(OutputsImportDialog), new PropertyMetadata(false));

        /// <summary>
        /// Supplied from outside before the dialog is shown. Nothing in this class changes it.
        /// </summary>
        public static readonly DependencyProperty OutputsProperty =
            DependencyProperty.Register("Outputs", typeof(List<IMotionOutput>), typeof(OutputsImportDialog), new PropertyMetadata(null));

        public OutputsImportDialog()
        {
            InitializeComponent();
            ShowCancel = true;
            Title = "Controllers import";
        }

        public bool AppendControllers
        {
            get { return (bool)GetValue(AppendControllersProperty); }
            set { SetValue(AppendControllersProperty, value); }
        }

        public List<IMotionOutput> Outputs
        {
            get { return (List<IMotionOutput>)GetValue(OutputsProperty); }
            set { SetValue(OutputsProperty, value); }
        }

        private void ReplaceControllers_Click(object sender, RoutedEventArgs e)
        {
            // Replace is reported as OK with AppendControllers false.
            AppendControllers = false;
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        private void AddControllers_Click(object sender, RoutedEventArgs e)
        {
            // Append is reported as OK with AppendControllers true.
            AppendControllers = true;
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }
    }
}
