/*
 * Obsolete linear gauge whose value can't be bound. It always shows the game's displayed RPM
 * percentage, or 0 when the game data or its NewData is null.
 */
using System;
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    [Obsolete]
    public class RPMGaugeItem : LinearGaugeItem, IBuiltIn
    {
        public string Category => "Engine";

        [NoBinding]
        public override double Value => base.Value;

        /// <summary>
        /// DefaultValue mirrors Value, so it can be set directly and raises its own change notice.
        /// </summary>
        public double DefaultValue
        {
            get => Value;
            set
            {
                if (DefaultValue == value) return;
                Value = value;
                OnPropertyChanged(nameof(DefaultValue));
            }
        }

        public override string ComponentTypeName => "RPM Gauge";

        public override void UpdateData(GameData data, Action<IBindable> postAction)
        {
            Value = data?.NewData?.CarSettings_CurrentDisplayedRPMPercent ?? 0;
        }
    }
}
