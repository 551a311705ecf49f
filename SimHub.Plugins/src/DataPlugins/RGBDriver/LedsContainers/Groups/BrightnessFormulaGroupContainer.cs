/*
 * Scales the brightness of every LED produced by the group's content by a percentage that an NCalc
 * formula computes each frame. SetResultBase evaluates BrightnessFormula through the parent
 * profile's engine, with 100 as the fallback value. It then writes each colour from res into a new
 * result at the same index, with that brightness applied. The group always reports active and
 * never requests a background clear.
 */
using System.Net.Http;
using Newtonsoft.Json;
using System.ComponentModel;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using System.Drawing;
using System.Collections.Generic;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using System;
using NCalc;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.DataPlugins.RGBDriver.UI.LedBehaviourEditors;
using SimHub.Plugins.DataPlugins.RGBDriver.UI.Group;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Groups
{
    [ContainerMetadata(80, "Change brightness using a formula", "Set computed brightness", "Special")]
    public class BrightnessFormulaGroupContainer : GroupContainerBase, IContainerGroup, IDropTarget, IConditionalGroup
    {
        private bool _clearBackgroundWhenActive;

        /// <summary>
        /// Serialized only when true, because DefaultValueHandling.Ignore is combined with a
        /// default of false.
        /// </summary>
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
        public override Control AdditionnalGroupEditor => new FormulaBrightnessGroup() { DataContext = this }; 

        /// <summary>
        /// The default formula gives 50, half brightness.
        /// </summary>
        private ExpressionValue _brightnessFormula = "50";
        
        public ExpressionValue BrightnessFormula
        {
            get { return _brightnessFormula; }
            set
            {
                // object.Equals handles null on either side, so replacing a formula with null, or
                // null with a formula, still raises the notification.
                if (!object.Equals(_brightnessFormula, value)) {
                    _brightnessFormula = value;
                    RaisePropertyChanged(nameof(BrightnessFormula));
                }
            }
        }
        /// <summary>
        /// Resetting goes through LoadDefaultSettings, which is empty here, so ResetGroup leaves
        /// the formula as it is.
        /// </summary>
        public override void ResetGroup()
        {
            LoadDefaultSettings();
        }

        public override LedResult SetResultBase(LedsGameData data, LedResult res, List<Settings.Profile> includedFrom)
        {
            // The result is read as a percentage: 100 leaves colours unchanged and 50 halves them.
            // 100 is also the fallback handed to the engine.
            var evaluatedBrightness = ParentProfile.NcalcEngine.ParseValueOrDefault(BrightnessFormula, 100);

            var result = new LedResult(HSLPreference) { Position = res.Position };
            // The highest slot is assigned first; the loop below later overwrites it with the
            // source colour.
            result[res.Width-1] = System.Drawing.Color.Transparent;
            for (int i = 0; i < res.Width; i++) {
                var color = res[i];

                // Indexes match one to one: source LED i goes to result index i, for i from 0 to
                // Width − 1.
                result[i] = res.Brightness(color, evaluatedBrightness/100, this.HSLPreference);
            }

            return result;
        }

        protected override bool IsActive(LedsGameData data) { return true; }

        /// <summary>
        /// Nothing to load, so the fields keep their initial values.
        /// </summary>
        public override void LoadDefaultSettings() { }
    }
}
