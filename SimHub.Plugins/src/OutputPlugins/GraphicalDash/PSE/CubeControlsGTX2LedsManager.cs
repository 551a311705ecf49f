/*
 * Lays out the GTX2 wheel for the Cube Controls driver. GetDriver builds a new 48-entry mapping on
 * each call, one entry per output, and passes it with 8205 where the GT Pro 2 passes 8202; the
 * remaining numbers are the same.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    /// <summary>
    /// GTX2 layout; the order of entries must follow the device output order.
    /// </summary>
    public class CubeControlsGTX2LedsManager : LedsGenericManager<CubeControlsLedsDriverV2>
    {
        #region LedsGenericManager
        /// <summary>
        /// Rev LED indexes 0 to 20 each appear once: 5 to 15 run straight, and 0 to 4 and 16 to 20
        /// are placed around that run. Buttons 0 to 12 each drive exactly two outputs. Buttons 10
        /// and 12 take BGR and BRG order only at their first entry, and the last output gets an
        /// IgnoreMap. The ThermalTake XRWG1 manager holds its own copy of this list, so a change
        /// made here does not reach it.
        /// </summary>
        public override CubeControlsLedsDriverV2 GetDriver()
        {

            // Buttons 6 and 1, and others, appear twice because two outputs share one button.
            return (CubeControlsLedsDriverV2)CubeControlsLedsDriverV2.GetDevice(
                    new PhysicalMapper(new IMap[] {
                    new ButtonMap(0),
                    new ButtonMap(5),

                    new ButtonMap(1),
                    new ButtonMap(6),

                    new ButtonMap(1),
                    new ButtonMap(6),

                    new ButtonMap(2),
                    new ButtonMap(7),

                    new ButtonMap(3),
                    new ButtonMap(8),

                    new ButtonMap(4),
                    new ButtonMap(9),


                    new LedMap(2),
                    new LedMap(18),

                    new LedMap(1),
                    new LedMap(19),

                    new LedMap(0),
                    new LedMap(20),


                    new ButtonMap(2),
                    new ButtonMap(7),

                    new ButtonMap(3),
                    new ButtonMap(8),

                    new ButtonMap(4),
                    new ButtonMap(9),


                    new ButtonMap(10, ColorOrder.BGR),
                    new ButtonMap(12, ColorOrder.BRG),


                    new LedMap(5),
                    new LedMap(6),
                    new LedMap(7),
                    new LedMap(8),
                    new LedMap(9),
                    new LedMap(10),
                    new LedMap(11),
                    new LedMap(12),
                    new LedMap(13),
                    new LedMap(14),
                    new LedMap(15),
                    new LedMap(4),
                    new LedMap(16),
                    new LedMap(3),
                    new LedMap(17),

                    new ButtonMap(0),
                    new ButtonMap(5),

                    new ButtonMap(11),
                    new ButtonMap(10),

                    new ButtonMap(12),
                    new ButtonMap(11),

                    new IgnoreMap()
                }),
                    8205,
                    -1,
                    4,
                    51314,
                    -1
                );
        }
        #endregion
    }
}
