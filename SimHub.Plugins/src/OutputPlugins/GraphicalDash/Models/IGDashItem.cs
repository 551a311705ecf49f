/*
 * A graphical dashboard item that can be bound, placed in a tree under a parent container. Init
 * links it to an editor model, dashboard and screen. Data flows in through UpdateData,
 * UpdatePostBindingData, UpdateBlinkingData and UpdateVisibilityData, and drawing happens in
 * RenderFrame. Editor state covers expansion, selection, freezing and designer defaults. Container
 * has JsonIgnore and Screen has WebIgnore.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using GameReaderCommon;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public interface IGDashItem : IBindable
    {

        /// <summary>
        /// Get-only: callers can change the list's contents but cannot replace the list.
        /// </summary>
        List<int> RepetitionStack { get; }

        IDrawableItemContainer ParentItem { get; }

        void Init(EditorModel source, Dashboard d, Screen s, bool editMode);
        IEnumerable<IGDashItem> GetAllChildItemsAndSelf();

        [JsonIgnore]
        FrameworkElement Container { get; set; }

        void SetDesignerDefaults();

        bool RenderFrame(DateTime frameTime);

        void UpdateData(GameData data, Action<IBindable> postAction);

        void UpdatePostBindingData(GameData data, Action<IBindable> postAction, List<string> screenNames);


        void UpdateBlinkingData(GameData data);

        void UpdateVisibilityData(GameData data);

        string ComponentTypeName { get; }

        bool IsExpanded { get; set; }

        string Description { get; }

        bool IsSelected { get; set; }

        bool IsFreezed { get; set; }

        string Name { get; set; }
        [WebIgnore]
        Screen Screen { get; set; }

        FrameworkElement ExtraEditControl { get; }

        void CommandReceived(DashActions command);

        void PrepareWeb();

        bool CanOpen { get; }

        int Sid { get; set; }
    }
}
