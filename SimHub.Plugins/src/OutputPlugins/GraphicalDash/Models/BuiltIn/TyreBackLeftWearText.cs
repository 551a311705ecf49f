/*
 * Shows rear-left tyre wear with format "0" and a "%" suffix. The class is marked Obsolete, so
 * using it triggers a compiler warning.
 */
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using System;
using System.ComponentModel;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    [Obsolete]
    public class TyreBackLeftWearText : DoubleTextBase
    {
        public TyreBackLeftWearText()
        {
            NoDataText = "N/A";
            Format = "0";
            TextAfterValue = "%";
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
                return "Back Left Tyre Wear";
            }
        }

        public override double? GetValue(ref StatusDataBase newdata)
        {
            // Always returns a non-null value, so no-data text appears only if the base handles
            // it. newdata must not be null.
            return new double?((double)newdata.TyreWearRearLeft);
        }
    }
}
