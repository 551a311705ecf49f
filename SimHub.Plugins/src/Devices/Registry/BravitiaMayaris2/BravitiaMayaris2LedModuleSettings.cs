/*
 * Pushes OLED label texts to the device as queued text commands. ApplyTexts runs on every driver
 * connect and after the label dialog is confirmed, and it acts only when the driver instance is a
 * BravitiaStandardProtocolDriver. It first sends both rows of every centre label, then for row 1
 * and row 2 the left and right position labels. GetRow cuts each line to 21 or 17 characters, the
 * same limits the editor enforces while typing.
 */
using LanleLio;
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Devices.Registry.BravitiaMayaris2
{
    public class BravitiaMayaris2LedModuleSettings : OutputPlugins.GraphicalDash.LedModules.LedModuleSettings<OutputPlugins.GraphicalDash.PSE.BravitiaMayaris2LedsManager>
    {
        public BravitiaMayaris2LedModuleSettings(OutputPlugins.GraphicalDash.LedModules.LedModuleOptions options) : base(options)
        {
        }

        protected override void DeviceDriver_OnConnect(object sender, EventArgs e)
        {
            // Labels are queued before the base connect handling runs.
            ApplyTexts();
            base.DeviceDriver_OnConnect(sender, e);
        }

        internal void ApplyTexts()
        {
            if (DeviceDriver.GetDriverInstance() is BravitiaStandardProtocolDriver driver)
            {
                var centerLabels = DeviceSettings.CenterLabelsEx;
                for (int i = 0; i < centerLabels.Count; i++)
                {
                    // Each command is the row code, a newline, the index digit and the text.
                    // Centre label 0 holding "Mode 1" gives "3\n0Mode 1", and since it has no
                    // second line it also gives "4\n0".
                    driver.EnqueueCommand("3\n" + i + GetRow(centerLabels[i].Content,0, 21));
                    driver.EnqueueCommand("4\n" + i + GetRow(centerLabels[i].Content,1, 21));
                }
                SendText(1, driver, DeviceSettings.LeftModesEx, 0);
                SendText(1, driver, DeviceSettings.RightModesEx, 1);

                SendText(2, driver, DeviceSettings.LeftModesEx, 0);
                SendText(2, driver, DeviceSettings.RightModesEx, 1);
            }
        }

        static string GetRow(string content, int row, int maxLength)
        {
            // Lines are split only on "\r\n", the separator the editor joins with. A missing row
            // yields "", and a longer line is cut, so a 25-character first line with maxLength 21
            // keeps its first 21 characters.
            var r = content.Split(new[] { "\r\n" }, StringSplitOptions.None).ItemAtIndexOrDefault(row) ?? "";
            if(r.Length > maxLength)
            {
                return r.Substring(0, maxLength);
            }
            return r;
        }

        static void SendText(int row, BravitiaStandardProtocolDriver driver, ObservableCollection<PositionMode> left, int position)
        {
            for (int i = 0; i < left.Count; i++)
            {
                var labels = left[i].PositionLabels.LabelsEx;
                for (int j = 0; j < labels.Count; j++)
                {
                    var label = labels[j];
                    // The prefix concatenates the row, the side (0 left, 1 right), the mode index
                    // and the label index with no separators. With the 3 modes and 8 labels the
                    // getters request, each index is a single digit: row 1, right side, mode 2,
                    // label 5 gives "1\n125" followed by that label's first line.
                    driver.EnqueueCommand($"{row}\n{position}" + i + j + GetRow(label.Content,row-1, 17));
                }
            }
        }

        /// <summary>
        /// Null when ExtraSettings holds some other type.
        /// </summary>
        BravitiaMayaris2ExtraSettings DeviceSettings => ExtraSettings as BravitiaMayaris2ExtraSettings;

        public override object GetExtraSettings()
        {
            return new BravitiaMayaris2ExtraSettings();
        }

        public override Control GetExtraSectionEditor()
        {
            return new BravitiaMayaris2ExtraUI { BravitiaMayaris2LedModuleSettings = this };
        }
    }
}
