/*
 * Effect group whose IsActive always returns true and which never asks for a background clear. Its
 * children therefore draw over whatever is already there. The metadata attribute registers it for
 * any device kind.
 */
using GongSolutions.Wpf.DragDrop;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Attributes;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base
{
    /// <summary>
    /// Contains a set of effect containers
    /// </summary>
    [ContainerMetadata(80, "Effect group", "Group effects", "Special", true, DeviceKind.Any)]
    public sealed class GroupContainer : GroupContainerBase, IMatrixContainerGroup, IDropTarget
    {
        protected override bool IsActive(LedsGameData data)
        {
            return true;
        }

        public override bool RequireBackgroundClear()
        {
            return false;
        }
    }
}
