/*
 * Defines the CSX3 mapping, a color filter that scales red, and a manager that opens a
 * CubeControlsLedsDriverV2 with that mapping. GetCSX3FPROMapping builds a new PhysicalMapper on
 * each call. The mapper holds button entries followed by one LED list, and that list's colors pass
 * through CubeControlRedFilter.
 */
using LanleLio;
using LanleLio.Mapper;
using System.Drawing;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class CubeControlsHelper
    {
        public static IPhysicalMapper GetCSX3FPROMapping()
        {   
            // There is one filter instance, and it is attached only to the LED list below; the
            // button entries have no filter.
            CubeControlRedFilter whiteColorFilter = new CubeControlRedFilter();
            // Holds 26 ButtonMap entries. Indices 0 to 13 come first in order, then 12 and 13
            // twice more and 14 and 15 three times, so each of these four indices appears three
            // times; 16 and 17 come last.
            var result = new PhysicalMapper(new IMap[] {
                    new ButtonMap(0),
                    new ButtonMap(1),

                    new ButtonMap(2),
                    new ButtonMap(3),

                    new ButtonMap(4),
                    new ButtonMap(5),

                    new ButtonMap(6),
                    new ButtonMap(7),

                    new ButtonMap(8),
                    new ButtonMap(9),

                    new ButtonMap(10),
                    new ButtonMap(11),

                    new ButtonMap(12),
                    new ButtonMap(13),



                    new ButtonMap(12),
                    new ButtonMap(13),

                    new ButtonMap(12),
                    new ButtonMap(13),



                    new ButtonMap(14),
                    new ButtonMap(15),

                    new ButtonMap(14),
                    new ButtonMap(15),

                    new ButtonMap(14),
                    new ButtonMap(15),


                    new ButtonMap(16),
                    new ButtonMap(17),

                    new LedMapList(new int[]{
                    3,
                    4,
                    5,
                    6,
                    7,
                    8,
                    9,
                    10,
                    11,
                    12,
                    13,
                    0,
                    16,
                    1,
                    15,
                    2,
                    14
                    }) {
                        // The LED list names each index from 0 to 16 exactly once, in a reordered
                        // sequence.
                        ColorFilter = whiteColorFilter,
                    },


                }
            );

            return result;
        }


        /// <summary>
        /// Scales the red channel by 8/15 and keeps green and blue. Red 255 becomes 255 / 15 * 8 =
        /// 136, and red 15 becomes 8. The three-argument FromArgb gives an opaque color, so any
        /// incoming alpha is dropped.
        /// </summary>
        public class CubeControlRedFilter : IColorFilter
        {
            public Color Filter(Color color)
            {
                return Color.FromArgb(
                    (byte)(
                        (color.R / 15f) * 8
                    ),
                    color.G,
                    color.B
                );
            }
        }

    }
    public class CubeControlsCSX3LedsManager : LedsGenericManager<CubeControlsLedsDriverV2>
    {
        #region LedsGenericManager
        public override CubeControlsLedsDriverV2 GetDriver()
        {

            // The CSX3 mapping is rebuilt each time a driver is requested.
            return (CubeControlsLedsDriverV2)CubeControlsLedsDriverV2.GetDevice(
                CubeControlsHelper.GetCSX3FPROMapping(),
                8200,
                -1,
                4,
                51314,
                -1
            );
        }
        #endregion
    }
}
