/*
 * Shows front-right tyre pressure with one decimal and no suffix. It is marked Obsolete, and
 * TyrePressureText selects the tyre through a setting instead.
 */
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using System;
using System.ComponentModel;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    [Obsolete]
    public class TyreFrontRightPressureText : DoubleTextBase
    {
        public TyreFrontRightPressureText()
        {
            NoDataText = "N/A";
            Format = "0.0";
            TextAfterValue = "";
        }

        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]
        public override string Category
        {
            get
            {
                return "Tyres";
            }
        }

        [Browsable(false)]
        public override string ComponentTypeName
        {
            get
            {
                return "Front Right Tyre Pressure";
            }
        }

        public override double? GetValue(ref StatusDataBase newdata)
        {
            // Always wraps the snapshot value in a non-null double?. newdata must not be null
            // here.
            return new double?((double)newdata.TyrePressureFrontRight);
        }
    }
}
