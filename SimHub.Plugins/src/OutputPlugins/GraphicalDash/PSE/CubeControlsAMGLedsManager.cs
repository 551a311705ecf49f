/*
 * Builds the LED-to-state mapping for this CubeControls device and opens its driver through
 * CubeControlsLedsDriverV2.GetDevice with fixed numeric arguments. Each call to GetDriver creates
 * a new mapping.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class CubeControlsAMGLedsManager : LedsGenericManager<CubeControlsLedsDriverV2>
    {
        #region LedsGenericManager
        public override CubeControlsLedsDriverV2 GetDriver()
        {
            // The mapping starts with one LedRangeMap over 0 to 19, followed by ButtonGroupMap
            // entries for groups 0 through 21 in order. Each group has a second argument of 1, 2
            // or 9: groups 6, 10, 11 and 15 take 9, groups 1 and 20 take 1, and the rest take 2.
            var mapping = new PhysicalMapper(new IMap[] {
                    new LedRangeMap(0,19),
                    new ButtonGroupMap(0, 2),
                    new ButtonGroupMap(1, 1),
                    new ButtonGroupMap(2, 2),
                    new ButtonGroupMap(3, 2),

                    new ButtonGroupMap(4, 2),
                    new ButtonGroupMap(5, 2),
                    new ButtonGroupMap(6, 9),
                    new ButtonGroupMap(7, 2),
                    new ButtonGroupMap(8, 2),

                    new ButtonGroupMap(9, 2),
                    new ButtonGroupMap(10, 9),
                    new ButtonGroupMap(11, 9),
                    new ButtonGroupMap(12, 2),
                    new ButtonGroupMap(13, 2),

                    new ButtonGroupMap(14, 2),
                    new ButtonGroupMap(15, 9),
                    new ButtonGroupMap(16, 2),
                    new ButtonGroupMap(17, 2),
                    new ButtonGroupMap(18, 2),

                    new ButtonGroupMap(19, 2),
                    new ButtonGroupMap(20, 1),
                    new ButtonGroupMap(21, 2)
                });

            // The cast passes a null result through, but any returned object that is not a
            // CubeControlsLedsDriverV2 makes it throw InvalidCastException.
            return (CubeControlsLedsDriverV2)CubeControlsLedsDriverV2.GetDevice(mapping,
                8204,
                -1,
                8,
                51314,
                -1
            );
        }
        #endregion
    }
}
