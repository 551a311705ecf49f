using GameReaderCommon;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public interface IGDashItem : IBindable
    {
       
        /// <summary>
        /// Current repetition indexes for this item; inner repeats come last.
        /// </summary>
        List<int> RepetitionStack { get; }

        /// <summary>
        /// Nullable when using TemplatedDash !
        /// </summary>
        IDrawableItemContainer ParentItem { get; }

        /// <summary>
        /// Use when a DashModel has been deserialized
        /// Because the whole layer must be the same;
        /// </summary>
        void Init(EditorModel source, Dashboard d, Screen s, bool editMode);

        /// <summary>
        /// Return all child items of the item and self
        ///  (to do recursive search for example)
        /// </summary>
        IEnumerable<IGDashItem> GetAllChildItemsAndSelf();


        /// <summary>
        /// Can be null with old SimHubDasboards
        /// </summary>
        [JsonIgnore]
        FrameworkElement Container { get; set; }

        /// <summary>
        /// Fills defaults for an item newly added in the designer.
        /// </summary>
        void SetDesignerDefaults();

        /// <param name="frameTime">Used to compute the frame delay</param>
        /// <returns>if true videoframe must be invalidated</returns>
        bool RenderFrame(DateTime frameTime);

        /// <summary>
        /// Call before rendering the Item, container can be null at this point
        /// </summary>
        void UpdateData(GameData data, Action<IBindable> postAction);

        /// <summary>
        /// Call before rendering the Item, container can be null at this point
        /// </summary>
        void UpdatePostBindingData(GameData data, Action<IBindable> postAction, List<string> screenNames);

        /// <summary>
        /// Call before rendering the Item, container can be null at this point
        /// </summary>
        void UpdateBlinkingData(GameData data);

        /// <summary>
        /// Call before rendering the Item, container can be null at this point
        /// </summary>
        void UpdateVisibilityData(GameData data);

        
        /// <summary>
        /// Type name used in templating
        /// </summary>
        string ComponentTypeName {get;}

        /// <summary>
        /// Tree expansion state in the editor.
        /// </summary>
        bool IsExpanded { get; set; }

        string Description { get; }

        bool IsSelected { get; set; }

        /// <summary>
        /// A frozen item is kept from being edited in the designer.
        /// </summary>
        bool IsFreezed { get; set; }

        /// <summary>
        /// Settable here, while IDrawableItemContainer exposes Name as read-only.
        /// </summary>
        string Name { get; set; }

        [WebIgnore]
        Screen Screen { get; set; }

        /// <summary>
        /// SHOULD be Cached and UI element SHOULD be created only one time
        /// </summary>
        FrameworkElement ExtraEditControl { get; }

        /// <summary>
        /// Receives outside actions such as next screen.
        /// </summary>
        void CommandReceived(DashActions command);

        /// <summary>
        /// Prepares the item before it is served to web clients.
        /// </summary>
        void PrepareWeb();

        /// <summary>
        /// Tells whether the item can be opened for editing.
        /// </summary>
        bool CanOpen { get; }

        /// <summary>
        /// Numeric id for the item; keep it unique within a dashboard.
        /// </summary>
        int Sid { get; set; }
    }
}
