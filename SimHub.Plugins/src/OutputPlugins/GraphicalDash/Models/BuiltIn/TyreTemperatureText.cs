/*
 * Tyres-group element showing one tyre's temperature as a whole number followed by a degree sign,
 * or "N/A" when there is no data. The tyre is chosen through the DisplayedTyre setting inherited
 * from TyreTextBase.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Enums;
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class TyreTemperatureText : TyreTextBase
    {
        public TyreTemperatureText()
        {
            NoDataText = "N/A";
            Format = "0";
            TextAfterValue = "°";
            RenderingSkip = 10;
        }

        [Browsable(false)]
        public override string ComponentTypeName => "Tyre Temperature";

        public override double? GetValue(ref GameReaderCommon.StatusDataBase newdata)
        {
            // Each of the four tyre values maps to its own status field; any other DisplayedTyre
            // value falls out of the switch and returns null.
            switch (DisplayedTyre)
            {
                case Tyres.FrontLeft:
                    return newdata.TyreTemperatureFrontLeft;
                case Tyres.FrontRight:
                    return newdata.TyreTemperatureFrontRight;
                case Tyres.RearLeft:
                    return newdata.TyreTemperatureRearLeft;
                case Tyres.RearRight:
                    return newdata.TyreTemperatureRearRight;
            }

            return null;
        }
    }
}
