/*
 * Registers a static light effect in the Effects UI group; its activity check accepts any game
 * data and it declines the idle color.
 */
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Attributes;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.LedsContainers {
    [ContainerMetadata( 100, "Static effect", "Generates a static light effect", uiGroup: "Effects" )]
    public sealed class StaticColorContainer : StaticColorContainerBase {
        protected override bool IsActiveBase( LedsGameData data ) => true;
        public override bool UseIdleColor() => false;
    }
}
