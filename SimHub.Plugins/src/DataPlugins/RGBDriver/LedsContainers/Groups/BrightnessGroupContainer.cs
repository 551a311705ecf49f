/*
 * Applies a fixed brightness percentage to every LED produced by the group's content. Brightness
 * is edited through the secondary editor. SetResultBase writes each colour from res into a new
 * result at the same index, scaled by Brightness / 100.0. The group always reports active, never
 * requests a background clear, and shows its current percentage in its container name.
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
using NCalc;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.DataPlugins.RGBDriver.UI.LedBehaviourEditors;
using SimHub.Plugins.DataPlugins.RGBDriver.UI.Group;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Groups
{
    [ContainerMetadata(80, "Change brightness", "Change brightness", "Special")]
    public class BrightnessGroupContainer : GroupContainerBase, IContainerGroup, IDropTarget, IConditionalGroup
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

        /// <summary>
        /// Percentage; the default of 100 keeps colours as they are.
        /// </summary>
        private int _brightness = 100;
        public int Brightness {
            get { return _brightness; }
            set
            {
                if (_brightness != value) {
                    _brightness = value;
                    // ContainerName includes the percentage, so it is notified together with
                    // Brightness to keep the displayed name current.
                    RaisePropertyChanged(nameof(ContainerName));
                    RaisePropertyChanged(nameof(Brightness));
                }
            }
        }

        /// <summary>
        /// The editor is built with a 0 to 100 range, but the property itself accepts any int.
        /// </summary>
        public override Control SecondaryGroupEditor => LedValue.For<BrightnessGroupContainer>("Brightness (%)", 0, 100, this, t => t.Brightness);

        public override void ResetGroup()
        {
            LoadDefaultSettings();
        }

        public override LedResult SetResultBase(LedsGameData data, LedResult res, List<Settings.Profile> includedFrom)
        {
            var result = new LedResult(HSLPreference) { Position = res.Position };
            // The highest slot is assigned first; the loop below later overwrites it with the
            // source colour.
            result[res.Width-1] = System.Drawing.Color.Transparent;
            for (int i = 0; i < res.Width; i++) {
                var color = res[i];

                // Dividing by 100.0 turns the integer percentage into a fraction without integer
                // truncation: 40 gives 0.4.
                result[i] = res.Brightness(color, this.Brightness / 100.0, this.HSLPreference);
            }

            return result;
        }

        /// <summary>
        /// For example, with Brightness 40 the name ends in " to 40%".
        /// </summary>
        public override string ContainerName => base.ContainerName + $" to {Brightness}%";

        protected override bool IsActive(LedsGameData data) { return true; }

        public override void LoadDefaultSettings() { }
    }
}
