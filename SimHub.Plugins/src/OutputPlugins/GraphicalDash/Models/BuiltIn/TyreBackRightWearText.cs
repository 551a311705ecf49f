/*
 * Shows rear-right tyre wear with format "0" and a "%" suffix. The class is marked Obsolete, so
 * using it triggers a compiler warning.
 */
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using System;
using System.ComponentModel;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    [Obsolete]
    public class TyreBackRightWearText : DoubleTextBase
    {
        public TyreBackRightWearText()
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
                return "Back Right Tyre Wear";
            }
        }

        public override double? GetValue(ref StatusDataBase newdata)
        {
            // Always returns a non-null value read directly from the snapshot. newdata must not be
            // null.
            return new double?((double)newdata.TyreWearRearRight);
        }
    }
}
