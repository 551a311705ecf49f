/*
 * Defines an effect group that is treated as active on every frame and does not request a
 * background clear before its effects draw; its grouping and drop behaviour come from the base
 * class.
 */
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using System.Windows;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base
{
    [ContainerMetadata(80, "Effect group", "Group effects", "Special", true, true)]
    public sealed class GroupContainer : GroupContainerBase, IContainerGroup, IDropTarget
    {
        /// <summary>
        /// Always true, so the group never switches off based on game data.
        /// </summary>
        protected override bool IsActive(LedsGameData data) => true;

        #region Method overrides

        public override bool RequireBackgroundClear() => false;

        #endregion
    }
}
