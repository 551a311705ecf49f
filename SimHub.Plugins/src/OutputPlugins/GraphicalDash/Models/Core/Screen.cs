using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// One screen of a dashboard: the items (and layers) drawn together; the dashboard shows one
    /// screen at a time.
    /// </summary>
    public partial class Screen : ContainerItemBase
    {
        [Browsable(false)]
        public override string ComponentTypeName => "Screen";

        /// <summary>
        /// Identifies the screen in the dashboard (kept across renames).
        /// </summary>
        [Browsable(false), NoBinding]
        public Guid ScreenId { get; set; } = Guid.NewGuid();

        [JsonIgnore, Browsable(false)]
        public string ScreenWebId => "screen_" + ScreenId;

        [JsonIgnore, Browsable(false), WebIgnore]
        public ObservableCollection<IGDashItem> Items => Childrens;

        /// <summary>
        /// Raised for every property change of an item of this screen.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> ChildChanged;

        public void NotifyChildChangedChanged(PropertyChangedEventArgs e)
        {
            ChildChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Ties the screen and all its items to the dashboard.
        /// </summary>
        public void Init(EditorModel source, Dashboard d, bool editMode)
        {
            Init(source, d, this, editMode);
        }

        /// <summary>
        /// Updates the screen's items from the current data: visibility first, then the bindings of
        /// the visible items, then blinking.
        /// </summary>
        public void UpdateItems(GameReaderCommon.GameData data, Action<IBindable> postAction = null)
        {
            foreach (var item in GetAllChildItemsAndSelf().ToList())
            {
                item.UpdateVisibilityData(data);
                if (item is DrawableItem drawable && !drawable.Visible)
                    continue;
                item.UpdateData(data, postAction);
                (item as IDashControl)?.Behavior?.Update(data);
                item.UpdateBlinkingData(data);
            }
        }
    }
}
