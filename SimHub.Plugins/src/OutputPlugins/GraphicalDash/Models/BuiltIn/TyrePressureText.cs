/*
 * Shows the pressure of whichever tyre DisplayedTyre selects, picking the matching snapshot field
 * in a switch. It inherits its category and tyre setting from TyreTextBase.
 */
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Enums;
using System.ComponentModel;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class TyrePressureText : TyreTextBase
    {
        public TyrePressureText()
        {
            NoDataText = "N/A";
            // The base constructor runs first and sets these same values, and this one then adds
            // RenderingSkip.
            Format = "0.0";
            TextAfterValue = "";
            RenderingSkip = 10;
        }

        [Browsable(false)]
        public override string ComponentTypeName
        {
            get
            {
                return "Tyre Pressure";
            }
        }

        public override double? GetValue(ref StatusDataBase newdata)
        {
            // Each named tyre returns a non-null value, for example FrontRight reads
            // TyrePressureFrontRight. Any other Tyres value falls to default and returns null.
            switch (DisplayedTyre)
            {
                case Tyres.FrontLeft:
                    return new double?((double)newdata.TyrePressureFrontLeft);
                case Tyres.FrontRight:
                    return new double?((double)newdata.TyrePressureFrontRight);
                case Tyres.RearLeft:
                    return new double?((double)newdata.TyrePressureRearLeft);
                case Tyres.RearRight:
                    return new double?((double)newdata.TyrePressureRearRight);
                default:
                    return default(double?);
            }
        }
    }
}
