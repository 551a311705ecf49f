using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Setup;
using SimHub.Plugins.Motion.UI;

namespace SimHub.Plugins.Motion.Outputs.ControllersAggregator
{
    /// <summary> Various extension methods for the <see cref="ControllersAggregatorOutput"/> class. </summary>
    public static class ControllersAggregatorOutputExtensions
    {
        /// <summary>
        /// This method adds a controller, then if needed an actuators mapping.
        /// </summary>
        /// <param name="controllersAggregatorOutput"> <see cref="ControllersAggregatorOutput"/> that we want to add a controller to. </param>
        /// <param name="dialogowner"> Owner of the dialog window for the output add. </param>
        /// <returns> <see cref="bool"/> whether the controller was added. </returns>
        internal static async Task<bool> AddController(this ControllersAggregatorOutput controllersAggregatorOutput, FrameworkElement dialogowner)
        {
            // The picker is limited to outputs that can be aggregated; cancelling it adds nothing
            // and returns false.
            var outputPicker = new OutputPicker().ForAggregated();
            if (await outputPicker.OpenDialog(dialogowner) == DialogResult.OK)
            {
                var output = outputPicker.SelectedOutput;
                // The new controller drives the same motion device as the aggregator.
                output.MotionDevice = controllersAggregatorOutput.MotionDevice;
                output.OutputId = Guid.NewGuid();
                controllersAggregatorOutput.AddController(output);
                // Review runs after the controller is already in the list, so its outcome does not
                // undo the add or change the true result.
                await ReviewAggregator.ReviewController(output, dialogowner);
                return true;
            }
            return false;
        }
        internal static void AddController(this ControllersAggregatorOutput controllersAggregatorOutput, IMotionOutput output)
        {
            // Every added output gets a fresh id, replacing any id it already carried.
            output.OutputId = Guid.NewGuid();
            // New entries always start enabled.
            controllersAggregatorOutput.AggregatedOutputs.Add(new AggregatedOutput
            {
                Output = output,
                IsEnabled = true
            });
        }

    }
}
