/*
 * Supplies the base LED manager with a Cube Controls driver for the GT Pro 2 wheel. GetDriver
 * builds a new physical mapping on each call and passes it to the driver factory along with fixed
 * numbers.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    /// <summary>
    /// The layout is written inline here rather than taken from CubeControlsHelper, as the CSX3
    /// manager does.
    /// </summary>
    public class CubeControlsGTPro2LedsManager : LedsGenericManager<CubeControlsLedsDriverV2>
    {
        #region LedsGenericManager
        /// <summary>
        /// GT Pro 2 layout, where IgnoreMap outputs stay dark.
        /// </summary>
        public override CubeControlsLedsDriverV2 GetDriver()
        {
            // The 26 entries map outputs in order. LED indexes 0 to 4 appear once each, scrambled
            // as 3, 1, 2, 0, 4, and buttons 6 and 7 fill the last eight outputs, with only the
            // final pair in BGR order. The trailing numbers match the other Cube Controls managers
            // apart from 8202.
            return (CubeControlsLedsDriverV2)CubeControlsLedsDriverV2.GetDevice(
                new PhysicalMapper(new IMap[] {
                    new ButtonMap(0),
                    new ButtonMap(1),
                    new ButtonMap(2),
                    new ButtonMap(3),

                    new IgnoreMap(),

                    new LedMap(3),
                    new LedMap(1),
                    new LedMap(2),

                    new IgnoreMap(),
                    new IgnoreMap(),

                    new ButtonMap(4),
                    new ButtonMap(5),

                    new IgnoreMap(),
                    new IgnoreMap(),

                    new LedMap(0),
                    new LedMap(4),

                    new IgnoreMap(),
                    new IgnoreMap(),


                    new ButtonMap(6),
                    new ButtonMap(7),

                    new ButtonMap(6),
                    new ButtonMap(7),

                    new ButtonMap(6),
                    new ButtonMap(7),

                    new ButtonMap(6, ColorOrder.BGR),
                    new ButtonMap(7, ColorOrder.BGR)
                }),
                8202,
                -1,
                4,
                51314,
                -1
            );
        }
        #endregion
    }
}
