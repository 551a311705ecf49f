/*
 * Validates a motion output's configuration before it runs and offers small helpers for working
 * with outputs. The two check methods share GetOutputErrors. It merges the output's own
 * configuration errors with axis-mapping checks that compare the device geometry's output axes
 * against the axes the output has configured. Errors are always written to the motion log. They
 * are also shown in a message box only when a UI element is passed. The remaining methods wrap an
 * output in an aggregator, list mismatched axes, rename the output through a dialog, and export
 * its settings to a file.
 */
using MathNet.Numerics.Interpolation;
using Microsoft.Win32;
using Newtonsoft.Json;
using SimHub.Motion;
using SimHub.Plugins.FileDialogs;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Outputs.ControllersAggregator;
using SimHub.Plugins.Motion.Outputs.ControllersAggregator.UI;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using TaltaZa;
using WelraLix;

namespace SimHub.Plugins.Motion.Contracts
{
    public static class IMotionOutputExtensions
    {
        /// <summary>
        /// An output that is already an aggregator is returned as is. Any other output is wrapped
        /// in a new aggregator that holds it as its only controller.
        /// </summary>
        public static ControllersAggregatorOutput ToAggregated(this IMotionOutput output)
        {
            if (output is ControllersAggregatorOutput controllersAggregatorOutput)
                return controllersAggregatorOutput;

            var aggregatedOutput = new ControllersAggregatorOutput();
            aggregatedOutput.AddController(output);

            return aggregatedOutput;
        }

        /// <summary>
        /// Returns true when errors were found, meaning the start must not proceed. This is the
        /// opposite meaning of CheckConfiguration's result. The message box is skipped when ui is
        /// null, but the error is still logged.
        /// </summary>
        public static async Task<bool> CheckAndShowConfigurationErrors(
            this IMotionOutput output,
            FrameworkElement ui,
            bool ignoreAxisAssignment,
            bool checkProfile)
        {
            var errors = GetOutputErrors(output, ignoreAxisAssignment);
            if (errors.Any())
            {
                if (ui is not null)
                    await SHMessageBox.Show("Simhub Can't start the motion platform yet, some parameters still needs to be reviewed before starting \r\n\r\n  - "
                        + string.Join("\r\n  - ", errors) + "\r\n\r\nPlease review your platform configuration (Platform Configuration)");

                MotionLogging.Current.Error("Can't start interface : \r\n" + string.Join("\r\n", errors));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when the caller may continue. That is the case when there are no errors,
        /// when the user answers Yes, or when ui is null and the errors are only logged.
        /// </summary>
        public static async Task<bool> CheckConfiguration(this IMotionOutput output, FrameworkElement ui)
        {
            var errors = GetOutputErrors(output, false);
            if (errors.Any())
            {
                MotionLogging.Current.Error("Invalid configuration : \r\n" + string.Join("\r\n", errors));
                if (ui is not null)
                {
                    var result = await SHMessageBox.Show("Some parameters still needs to be reviewed \r\n\r\n  - "
                        + string.Join("\r\n  - ", errors) + "\r\n\r\nDo you want to continue anyway ?", "Configuration issues", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    return result == System.Windows.Forms.DialogResult.Yes;
                }
            }

            return true;
        }

        /// <summary>
        /// Axis checks are skipped entirely when ignoreAxisAssignment is set, when the device is in
        /// dry-run mode, or when CheckAxisAssignment is off. In strict mode every unmapped geometry
        /// axis is an error. Relaxed mode instead judges each component group as a whole.
        /// </summary>
        private static List<string> GetOutputErrors(IMotionOutput output, bool ignoreAxisAssignment)
        {
            var errors = new List<string>();
            errors.AddRange(output.GetOutputConfigurationErrors(ignoreAxisAssignment).ToList());

            if (!ignoreAxisAssignment
                && !output.MotionDevice.EnableDryRunMode
                && output.MotionDevice.PowerSettings.CheckAxisAssignment)
            {
                if (!output.MotionDevice.PowerSettings.CheckAxisAssignmentRelax)
                {
                    AddAllUnmappedAxis(output, errors);
                }
                else
                {
                    // Both sides are lists of (target, role) value tuples. This lets Contains
                    // match on both fields together.
                    var allOutputAxis = output.MotionDevice.GeometryAggregator.GetOutputAxis().ToList();
                    var mappedAxis = new HashSet<(MotionTarget Taget, ActuatorRole Role)>(output.GetConfiguredAxis());

                    // Groups are keyed by (target, component group), so the same group on two
                    // targets is checked separately. For example, if a group holds axes A and B
                    // and only A is mapped, B is reported as an error. If neither is mapped, only
                    // a warning is logged.
                    var outputsByGroup = allOutputAxis
                    .GroupBy(r => (r.Item1, ActuatorRoleMeta.GetGroup(r.Item2)))
                    .Where(g => g.Key.Item2 != ComponentGroup.None);  //Ignore control axis like CommonScale
                    var atLeastOneGroupActive = false;

                    foreach (var group in outputsByGroup)
                    {
                        var groupKey = group.Key;

                        var groupItems = group.ToList();

                        var anyAxisMapped = groupItems.Any(groupItem => mappedAxis.Contains(groupItem));

                        if (!anyAxisMapped)
                        {
                            MotionLogging.Current.Warn($"{output.DisplayName}: '{groupKey}' group has no mapped axes. This group will idle safely.");
                        }
                        else
                        {
                            atLeastOneGroupActive = true; //A least one group is valid

                            //validate all axis of this group as required
                            foreach (var missing in groupItems)
                            {
                                if (!mappedAxis.Contains(missing))
                                {
                                    errors.Add($"Axis {missing.Item1}  {EnumLoc.GetDescription(missing.Item2)} is not mapped to any active controller");
                                }
                            }
                        }
                    }

                    // If no group had even one mapped axis, relaxed mode falls back to the strict
                    // listing, so a fully unmapped output still fails.
                    if (!atLeastOneGroupActive)
                    {
                        //At least one group from this output should be active, otherwise nothing is mapped at all
                        AddAllUnmappedAxis(output, errors);
                    }
                }
            }

            return errors;
        }

        private static void AddAllUnmappedAxis(IMotionOutput output, List<string> errors)
        {
            foreach (var mapping in output.GetUnmappedAxis())
            {
                errors.Add($"Axis {mapping.Taget} {EnumLoc.GetDescription(mapping.Role)} is not mapped to any active controller");
            }
        }

        /// <summary>
        /// Returns the geometry axes that the output has not configured. Missing device or geometry
        /// data yields an empty list instead of throwing. The Where is deferred, so it is evaluated
        /// when the caller enumerates the result.
        /// </summary>
        public static IEnumerable<(MotionTarget Taget, ActuatorRole Role)> GetUnmappedAxis(this IMotionOutput output)
        {
            var axis = output.MotionDevice?.GeometryAggregator?.GetOutputAxis()?.ToList() ?? new List<(MotionTarget Taget, ActuatorRole Role)>();
            var mappedAxis = output?.GetConfiguredAxis() ?? new List<(MotionTarget Taget, ActuatorRole Role)>();
            return axis.Where(i => !mappedAxis.Contains(i));
        }

        /// <summary>
        /// This is the reverse of GetUnmappedAxis. It returns the configured axes that the current
        /// geometry does not produce.
        /// </summary>
        public static IEnumerable<(MotionTarget Taget, ActuatorRole Role)> GetUnmappedGeometry(this IMotionOutput output)
        {
            var axis = output.MotionDevice?.GeometryAggregator?.GetOutputAxis()?.ToList() ?? new List<(MotionTarget Taget, ActuatorRole Role)>();
            var mappedAxis = output?.GetConfiguredAxis() ?? new List<(MotionTarget Taget, ActuatorRole Role)>();
            return mappedAxis.Where(i => !axis.Contains(i));
        }

        /// <summary>
        /// On OK, a trimmed name equal to Name stores null instead of a custom name. Comments are
        /// overwritten with the dialog's text. A cancelled dialog changes nothing.
        /// </summary>
        public static async Task Rename(this IMotionOutput output, FrameworkElement uiOwner)
        {
            var dialog = new NameAndCommentsEdit
            {
                ControllerName = output.DisplayName,
                Comments = output.Comments
            };

            if (await dialog.ShowDialogWindowAsync(uiOwner, DialogOptions.None) == System.Windows.Forms.DialogResult.OK)
            {
                output.CustomName = dialog.ControllerName?.Trim() == output.Name ? null : dialog.ControllerName?.Trim();
                output.Comments = dialog.Comments;
            }
        }

        /// <summary>
        /// The file name is built from the cleaned DisplayName. The output is written as JSON
        /// wrapped in a MotionControllerSettings object. Nothing is written if the dialog is
        /// cancelled.
        /// </summary>
        public static void ExportToFile(this IMotionOutput output)
        {
            var saveFileDialog = new SHSaveFileDialog("MotionOutputSettingExport", Environment.SpecialFolder.Personal, new[] { "SimHub" })
            {
                Filter = "Motion Output Setting (*.shmotioncontroller)|*.shmotioncontroller",
                FileName = FileOP.CleanFileName(output.DisplayName) + ".shmotioncontroller"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                var device = new Simhub.Plugins.Motion.Settings.MotionControllerSettings { Output = output };
                device.ToJsonFile(saveFileDialog.FileName, false);
            }
        }
    }
}
