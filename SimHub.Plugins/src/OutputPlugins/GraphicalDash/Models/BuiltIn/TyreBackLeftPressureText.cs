/*
 * Obsolete Tyres-group element showing the rear-left tyre pressure with one decimal, "N/A" for
 * missing data and no unit suffix. GetValue returns the nullable status reading as is.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using System;
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    [Obsolete]
    public class TyreBackLeftPressureText : DoubleTextBase
    {
        public TyreBackLeftPressureText()
        {
            NoDataText = "N/A";
            Format = "0.0";
            TextAfterValue = "";
        }

        [Browsable(false), Newtonsoft.Json.JsonIgnore]
        public override string Category
        {
            get => "Tyres";
        }

        [Browsable(false)]
        public override string ComponentTypeName => "Back Left Tyre Pressure";

        public override double? GetValue(ref GameReaderCommon.StatusDataBase newdata)
        {
                return newdata.TyrePressureRearLeft;
        }
    }
}
