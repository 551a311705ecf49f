/*
 * Code-behind for the settings panel of a controllers aggregator output. Add and import act on the
 * Output dependency property and its MotionDevice. Delete, rename, export and reset act on the
 * AggregatedOutput found in the data context of the clicked element. Delete and reset only proceed
 * once the user confirms in a message box.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Styles;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Forms;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.UI;

namespace SimHub.Plugins.Motion.Outputs.ControllersAggregator.UI
{
    /// <summary>
    /// Logique d'interaction pour ControllersAggregatorOutputSettings.xaml
    /// </summary>
    public partial class ControllersAggregatorOutputSettings : System.Windows.Controls.UserControl
    {
        public ControllersAggregatorOutputSettings()
        {
            InitializeComponent();
        }

        public ControllersAggregatorOutput Output
        {
            get { return (ControllersAggregatorOutput)GetValue(OutputProperty); }
            set { SetValue(OutputProperty, value); }
        }

        /// <summary>
        /// The default is null, and the add and import handlers read Output without a check, so it
        /// has to be bound before those buttons are used.
        /// </summary>
        public static readonly DependencyProperty OutputProperty =
            DependencyProperty.Register("Output", typeof(ControllersAggregatorOutput), typeof(ControllersAggregatorOutputSettings), new PropertyMetadata(null));


        private async void AddController_Click(object sender, RoutedEventArgs e)
        {
            await Output.AddController(this);
        }

        private async void DeleteController_click(object sender, RoutedEventArgs e)
        {
            // The clicked element's data context supplies the controller, so these buttons are
            // expected to sit inside each item's template.
            AggregatedOutput controller = (sender as FrameworkElement).GetDataContext<AggregatedOutput>();

            // The entry is removed from AggregatedOutputs only when the user answers OK. Cancel
            // leaves the collection unchanged.
            if (await SHMessageBox.Show("Are you sure you want to delete this controller ?", "Confirm delete", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == DialogResult.OK)
            {
                this.Output.AggregatedOutputs.Remove(controller);
            }
        }

        private async void RenameController_click(object sender, RoutedEventArgs e)
        {
            AggregatedOutput controller = (sender as FrameworkElement).GetDataContext<AggregatedOutput>();

            await controller.Output.Rename(this);
        }

        private async void ExportController_click(object sender, RoutedEventArgs e)
        {
            AggregatedOutput controller = (sender as FrameworkElement).GetDataContext<AggregatedOutput>();

            // The export is a plain synchronous call that is not awaited, unlike rename.
            controller.Output.ExportToFile();
        }

        private async void ResetController_click(object sender, RoutedEventArgs e)
        {
            if (await SHMessageBox.Show("Do you want to reset this controller ? (motion effects profiles and geometry won't be changed)", "Reset controller settings", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == DialogResult.Yes)
            {
                AggregatedOutput controller = (sender as FrameworkElement).GetDataContext<AggregatedOutput>();

                var oldController = controller.Output;
                // A fresh instance of the same concrete output type is created through its
                // parameterless constructor. It replaces the old one, so all of the old settings
                // are dropped.
                controller.Output = (IMotionOutput)Activator.CreateInstance(controller.Output.GetType());

                // Before LoadDefaultSettings runs on the new instance, its aggregation flag,
                // parent output and motion device are copied from the old one. This keeps it
                // attached where the old controller was.
                controller.Output.IsAggregated = oldController.IsAggregated;
                controller.Output.ParentOutput = oldController.ParentOutput;
                controller.Output.MotionDevice = oldController.MotionDevice;

                controller.Output.LoadDefaultSettings();
            }
        }

        private async void ImportController_Click(object sender, RoutedEventArgs e)
        {
            // The import goes through the aggregator's MotionDevice, and this control is passed as
            // the owner.
            await Output.MotionDevice.ImportControllers(this);
        }

    }
}
