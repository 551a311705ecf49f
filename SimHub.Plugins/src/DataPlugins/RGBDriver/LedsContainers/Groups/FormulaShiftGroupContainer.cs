/*
 * Moves the LEDs produced by the group's content along the strip by an offset computed each frame
 * from ShiftFormula. SetResultBase evaluates the formula with the parent profile's NCalc engine
 * and truncates it to an int. It then writes each source colour at its own index plus that offset
 * in a new result. Slots below the offset receive no colour from the content. The group always
 * reports active and never requests a background clear.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
using SimHub.Plugins.DataPlugins.RGBDriver.UI.LedBehaviourEditors;
using GongSolutions.Wpf.DragDrop;
using NCalc;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriver.UI.Group;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Groups
{
    [ContainerMetadata(80, "Shift leds", "Shift leds based on a formula", "Special", false, true)]
    public class FormulaShiftGroupContainer : GroupContainerBase, IContainerGroup, IDropTarget, IConditionalGroup
    {
        private bool _clearBackgroundWhenActive;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(false)]
        public bool ClearBackgroundWhenActive
        {
            get { return _clearBackgroundWhenActive; }
            set
            {
                if (_clearBackgroundWhenActive != value) {
                    _clearBackgroundWhenActive = value;
                    RaisePropertyChanged(nameof(ClearBackgroundWhenActive));
                }
            }
        }
      
        public override bool RequireBackgroundClear() { return false; }
        public override Control SecondaryGroupEditor => null;

        /// <summary>
        /// The default formula shifts by 5 positions.
        /// </summary>
        private ExpressionValue _shiftFormula = "5";
        public ExpressionValue ShiftFormula
        {
            get { return _shiftFormula; }
            set
            {
                if (!object.Equals(_shiftFormula, value))
                {
                    _shiftFormula = value;
                    RaisePropertyChanged(nameof(ShiftFormula));
                }
            }
        }
        public override void ResetGroup()
        {
            LoadDefaultSettings();
        }

        public override LedResult SetResultBase(LedsGameData data, LedResult res, List<Settings.Profile> includedFrom)
        {
            // The cast truncates toward zero, so 2.7 becomes 2 and −1.5 becomes −1. 0 is the
            // engine fallback and means no shift.
            var shift = (int) ParentProfile.NcalcEngine.ParseValueOrDefault(ShiftFormula, 0);

            var result = new LedResult(HSLPreference) { Position = res.Position };
            // The last shifted slot is assigned before the loop; the loop then overwrites it with
            // the final source colour.
            result[res.Width - 1 + shift] = System.Drawing.Color.Transparent;
            for (int i = 0; i < res.Width; i++)
            {
                var color = res[i];

                // For example, with Width 10 and shift 5, source indexes 0–9 land at 5–14, and
                // indexes 0–4 are never written.
                result[i + shift] = color;
            }

            return result;
        }

        protected override bool IsActive(LedsGameData data) { return true; }

        public override Control AdditionnalGroupEditor => new FormulaShiftGroup() { Container = this }; 

        /// <summary>
        /// Nothing to load, so ResetGroup leaves ShiftFormula as it is.
        /// </summary>
        public override void LoadDefaultSettings() { }


    }
}
