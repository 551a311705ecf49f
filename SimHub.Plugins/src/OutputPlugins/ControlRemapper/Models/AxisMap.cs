/*
 * Describes how one source axis is mapped: which axis and direction it reads, its value range, an
 * optional spline filter, and the values shown in the UI. Each setter ignores unchanged values and
 * raises notifications through the inherited RaisePropertyChanged. AxisName and Direction also
 * notify InputName, because the display name is built from both. OutputValue is written without
 * any notification, and RefreshUI later copies it into UIOutputValue, so the UI only sees new
 * values when RefreshUI runs. Members marked JsonIgnore are runtime-only and are not saved.
 */
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Helpers;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    public class AxisMap : InputMap
    {
        Axis _AxisName;
        public Axis AxisName
        {
            get => _AxisName;
            set
            {
                if (_AxisName == value)
                    return;
                _AxisName = value;
                RaisePropertyChanged(this, nameof(InputName));
                RaisePropertyChanged(this, nameof(AxisName));
            }
        }

        double _RawValue;
        [JsonIgnore]
        public double RawValue
        {
            get => _RawValue;
            set
            {
                if (_RawValue == value)
                    return;
                _RawValue = value;
                RaisePropertyChanged(this, nameof(RawValue));
            }
        }

        Movement _Direction;
        public Movement Direction
        {
            get => _Direction;
            set
            {
                if (_Direction == value)
                    return;
                _Direction = value;
                RaisePropertyChanged(this, nameof(InputName));
                RaisePropertyChanged(this, nameof(Direction));
            }
        }

        /// <summary>
        /// Only the two center-based directions get a suffix; MinToMax, MaxToMin and any other
        /// value add nothing.
        /// </summary>
        private string DirectionToShortString()
        {
            switch (Direction)
            {
                case Movement.CenterToMinimum: return "-";
                case Movement.CenterToMax: return "+";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// For example, an axis whose name prints as X gives "X+" with CenterToMax, "X-" with
        /// CenterToMinimum, and just "X" with MinToMax.
        /// </summary>
        [JsonIgnore]
        public override string InputName => AxisName + DirectionToShortString();

        [JsonIgnore]
        public double OutputValue { get; set; }

        double _UIOutputValue = 0;
        [JsonIgnore]
        public virtual double UIOutputValue
        {
            get => _UIOutputValue;
            set
            {
                if (_UIOutputValue == value)
                    return;
                
                _UIOutputValue = value;
                RaisePropertyChanged(this, nameof(UIOutputValue));
            }
        }

        /// <summary>
        /// Only these four directions are offered for selection, so Movement.None never appears in
        /// the list.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<Movement> AvailableDirections
        {
            get
            {
                yield return Movement.MinToMax;
                yield return Movement.MaxToMin;
                yield return Movement.CenterToMinimum;
                yield return Movement.CenterToMax;
            }
        }

        public override void RefreshUI()
        {
            UIOutputValue = OutputValue;
        }

        double _MinValue;
        public double MinValue
        {
            get => _MinValue;
            set
            {
                if (_MinValue == value)
                    return;
                _MinValue = value;
                RaisePropertyChanged(this, nameof(MinValue));
            }
        }

        /// <summary>
        /// A new map starts with the range 0 to 100; loaded settings overwrite these defaults.
        /// </summary>
        private double _MaxValue = 100;
        public double MaxValue
        {
            get => _MaxValue;
            set
            {
                if (_MaxValue == value)
                    return;
                _MaxValue = value;
                RaisePropertyChanged(this, nameof(MaxValue));
            }
        }
        bool _UseSplineFilter;
        public bool UseSplineFilter
        {
            get => _UseSplineFilter;
            set
            {
                if (_UseSplineFilter == value)
                    return;

                _UseSplineFilter = value;
                RaisePropertyChanged(this, nameof(UseSplineFilter));
            }
        }

        /// <summary>
        /// Json.NET uses the ShouldSerialize-plus-property-name convention, so the filter settings
        /// are saved only while UseSplineFilter is on.
        /// </summary>
        public bool ShouldSerializeSplineFilter() => UseSplineFilter;

       /// <summary>
       /// A filter instance exists from construction, so readers need no null check. The setter is
       /// internal and compares with object.Equals before it replaces the filter and notifies.
       /// </summary>
       private AxisMapSplineFilter _SplineFilter = new AxisMapSplineFilter();
        public AxisMapSplineFilter SplineFilter
        {
            get => _SplineFilter;
            internal set
            {
                if (object.Equals(_SplineFilter, value))
                    return;

                _SplineFilter = value;
                RaisePropertyChanged(this, nameof(SplineFilter));
            }
        }
    }
}
