/*
 * Mirrors the first part of the group's content onto the far end of a strip TotalWidth LEDs long.
 * SetResultBase copies each source colour to index i and to TotalWidth − 1 − i, so index 0 pairs
 * with the last LED. The width is edited through the secondary editor, which is built with a 2 to
 * 512 range. The group always reports active and never requests a background clear.
 */
using System.Linq;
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

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Groups
{
    [ContainerMetadata(80, "Mirror leds", "Mirror leds", "Special", false, true)]
    public class MirrorGroupContainer : GroupContainerBase, IContainerGroup, IDropTarget, IConditionalGroup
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
        
        public override Control SecondaryGroupEditor => LedValue.For<MirrorGroupContainer>("Total led count", 2, 512, this, t => t.TotalWidth);

        /// <summary>
        /// Full output length covering both halves; the default of 16 gives two halves of 8.
        /// </summary>
        private int _totalWidth = 16;
        public int TotalWidth
        {
            get { return _totalWidth; }
            set
            {
                if (_totalWidth != value) {
                    _totalWidth = value;
                    RaisePropertyChanged(nameof(TotalWidth));
                }
            }
        }
        public override void ResetGroup()
        {
            LoadDefaultSettings();
        }

        public override LedResult SetResultBase(LedsGameData data, LedResult res, List<Settings.Profile> includedFrom)
        {
            var result = new LedResult(HSLPreference) { Position = res.Position };
            // The last output slot is assigned before the loop; at i = 0 the loop overwrites it
            // with the first source colour.
            result[TotalWidth - 1] = System.Drawing.Color.Transparent;
            // Copies at most TotalWidth / 2 source LEDs, and never more than res.Width. With
            // TotalWidth 5 the loop runs for i = 0 and 1, filling 0, 1 and 4, 3, and index 2 is
            // not written. With res.Width 3 and TotalWidth 16, only 0–2 and 15–13 get colours.
            for (int i = 0; i < Math.Min(TotalWidth/2, res.Width); i++)
            {
                var color = res[i];

                result[i] = color;
                result[TotalWidth - 1 - i] = color;
            }

            return result;
        }

        protected override bool IsActive(LedsGameData data) { return true; }


        public override void LoadDefaultSettings() { }


    }
}
