/*
 * Holds display state for a motion monitor view: flags choosing which axes and sensors appear,
 * plus a list of target-position rows. Each row pairs a fixed label and unit with a getter that
 * reads one number from a MotionDevice, and UpdateValue turns that number into display text.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using PropertyChanged;
using Simhub.Plugins.Motion.Settings;

namespace SimHub.Plugins.Motion.MotionCompensation
{
    public class MMFMonitorPositionStatusModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Get-only and created once, so bound views keep the same collection instance while rows
        /// are added or removed in place.
        /// </summary>
        public ObservableCollection<MMFMonitorTargetPositionItem> TargetPositionItems { get; } = new ObservableCollection<MMFMonitorTargetPositionItem>();

        /// <summary>
        /// Internal setters mean only code in this assembly decides which sections are shown.
        /// </summary>
        public bool ShowPlatformSensor { get; internal set; }
        public bool ShowPitch { get; internal set; }
        public bool ShowRoll { get; internal set; }
        public bool ShowHeave { get; internal set; }
        public bool ShowYaw { get; internal set; }
        public bool ShowSingleTL { get; internal set; }
        public bool ShowFrontTL { get; internal set; }
        public bool ShowRearTL { get; internal set; }
        public bool ShowDedicatedSurge { get; internal set; }
        public bool ShowDedicatedSurgeSecondary { get; internal set; }
        public bool ShowDedicatedSway { get; internal set; }
        public bool ShowDedicatedHeave { get; internal set; }
        public bool ShowDedicatedPitch { get; internal set; }
        public bool ShowDedicatedRoll { get; internal set; }
        public bool ShowDedicatedYaw { get; internal set; }
    }

    public class MMFMonitorTargetPositionItem : INotifyPropertyChanged
    {
        private readonly string unit;
        private readonly Func<MotionDevice, double> valueGetter;
        public string Label { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        public MMFMonitorTargetPositionItem(string label, string unit, Func<MotionDevice, double> valueGetter)
        {
            Label = label;
            this.unit = unit;
            this.valueGetter = valueGetter;
        }

        public void UpdateValue(MotionDevice device)
        {
            // Invariant culture and two decimals keep the text the same in every locale, e.g. 1.5
            // with unit "mm" gives "1.50mm".
            DisplayValue = $"{valueGetter(device).ToString("0.00", CultureInfo.InvariantCulture)}{unit}";
        }

        /// <summary>
        /// Null until UpdateValue first runs.
        /// </summary>
        public string DisplayValue { get; private set; }
    }
}
