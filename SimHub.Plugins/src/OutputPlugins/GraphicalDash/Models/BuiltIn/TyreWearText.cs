/*
 * Tyres-group element showing one tyre's wear as a whole number followed by "%", or "N/A" when
 * there is no data. The DisplayedTyre setting from TyreTextBase selects which tyre is read.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Enums;
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class TyreWearText : TyreTextBase
    {
        public TyreWearText()
        {
            NoDataText = "N/A";
            Format = "0";
            TextAfterValue = "%";
            RenderingSkip = 10;
        }

        [Browsable(false)]
        public override string ComponentTypeName => "Tyre Wear";

        public override double? GetValue(ref GameReaderCommon.StatusDataBase newdata)
        {
            // Each of the four tyre values selects its own wear field; any DisplayedTyre value
            // outside these cases returns null.
            switch (DisplayedTyre)
            {
                case Tyres.FrontLeft:
                    return newdata.TyreWearFrontLeft;
                case Tyres.FrontRight:
                    return newdata.TyreWearFrontRight;
                case Tyres.RearLeft:
                    return newdata.TyreWearRearLeft;
                case Tyres.RearRight:
                    return newdata.TyreWearRearRight;
            }

            return null;
        }
    }
}
