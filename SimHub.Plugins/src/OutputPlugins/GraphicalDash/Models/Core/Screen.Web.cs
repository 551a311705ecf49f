using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// The layers a screen is shown with (other screens of the dashboard, drawn in front of or behind
    /// it, stored by their ids) and whether the screen of an overlay is showing.
    /// </summary>
    public partial class Screen
    {
        [Browsable(false), NoBinding]
        public Guid? ForegroundLayerId { get; set; }

        [Browsable(false), NoBinding]
        public Guid? BackgroundLayerId { get; set; }

        [JsonIgnore, Browsable(false), WebIgnore]
        public Screen ForegroundLayer
        {
            get => GetLayer(ForegroundLayerId);
            set => ForegroundLayerId = value?.ScreenId;
        }

        [JsonIgnore, Browsable(false), WebIgnore]
        public Screen BackgroundLayer
        {
            get => GetLayer(BackgroundLayerId);
            set => BackgroundLayerId = value?.ScreenId;
        }

        /// <summary>The screen drawn behind this one, as the editor's preview redraws with it.</summary>
        [JsonIgnore, Browsable(false), WebIgnore]
        public Screen EffectiveBackgroundScreen => BackgroundLayer;

        /// <summary>The screens the layer editors offer: the other screens of the dashboard.</summary>
        [JsonIgnore, Browsable(false), WebIgnore]
        public IEnumerable<Screen> AvailableForegroundLayers => Owner?.Screens.Where(s => s != this);

        [JsonIgnore, Browsable(false), WebIgnore]
        public IEnumerable<Screen> AvailableBackgroundLayers => AvailableForegroundLayers;

        private Screen GetLayer(Guid? id)
        {
            return id.HasValue && id != ScreenId ? Owner?.GetScreenById(id.Value) : null;
        }

        /// <summary>
        /// The screens of an overlay show together, each while its visibility says so; in other
        /// dashboards only the selected screen shows.
        /// </summary>
        [JsonIgnore, Browsable(false), WebIgnore]
        public bool OverlayVisible => Visible && (Owner?.IsOverlay == true || Owner?.SelectedScreen == this);
    }
}
