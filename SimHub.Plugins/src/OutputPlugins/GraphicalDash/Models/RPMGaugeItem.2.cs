/*
 * Shows the displayed RPM percentage as a linear gauge. Value is marked NoBinding, and UpdateData
 * sets it directly from CarSettings_CurrentDisplayedRPMPercent on each update.
 */
using System;
using System.ComponentModel;
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    [Obsolete]
    public class RPMGaugeItem : LinearGaugeItem, IBuiltIn
    {
        public string Category
        {
            get { return "Engine"; }
        }

        [NoBinding]
        public override double Value
        {
            get { return base.Value; }
        }

        public double DefaultValue
        {
            // DefaultValue reads and writes the same Value the gauge shows.
            get { return Value;}
            set
            {
                if (DefaultValue == value)
                    return;

                Value = value;
                UpdateAppearance("DefaultValue");
            }
        }

        
        public override string ComponentTypeName
        {
            get { return "RPM Gauge"; }
        }

        public override void UpdateData(GameData data,Action<IBindable> postAction)
        {
            // Falls back to 0 when data or NewData is null; base.UpdateData is not called here.
            Value = data?.NewData?.CarSettings_CurrentDisplayedRPMPercent ?? 0;
        }
    }
}
