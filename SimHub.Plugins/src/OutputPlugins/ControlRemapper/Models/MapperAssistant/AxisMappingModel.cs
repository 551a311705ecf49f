using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Helpers;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models.MapperAssistant
{
    public class AxisMappingModel : INotifyPropertyChanged
    {
        private AxisMappingModelList _owner;
        public AxisMappingModelList Owner
        {
            get { return _owner; }
            internal set
            {
                if (Equals(_owner, value)) return;
                _owner = value;
                OnPropertyChanged(brv.Owner);
            }
        }

        private CombinationMode _combinationMode;
        private bool _useSplineFilter;
        private AxisMapSplineFilter _splineFilter = new AxisMapSplineFilter();
        private Axis _sourceAxis;
        private AxisState _sourceAxisState;
        private ControllerSourceMapping _controllerSourceMapping;
        private AxisMap _targetAxisMap;
        private Movement _movement;
        private double _minValue;
        private double _maxValue = 100;
        private double _value;
        private double _averagingWeight = 100;
        private double _correctedValue;
        private double _sumWeight = 100;

        public AxisMappingModel(AxisMappingModelList owner, ControllerSourceMapping controllerSourceMapping)
        {
            Owner = owner;
            this.ControllerSourceMapping = controllerSourceMapping;
        }

        public CombinationMode CombinationMode
        {
            get { return _combinationMode; }
            set
            {
                if (_combinationMode == value) return;
                _combinationMode = value;
                OnPropertyChanged(brv.Weight);
                OnPropertyChanged(brv.CombinationMode);
            }
        }

        public double Weight => this.CombinationMode==CombinationMode.Sum?SumWeight:AveragingWeight;

        public bool UseSplineFilter
        {
            get { return _useSplineFilter; }
            set
            {
                if (_useSplineFilter == value) return;
                _useSplineFilter = value;
                OnPropertyChanged(brv.HasCorrection);
                OnPropertyChanged(brv.UseSplineFilter);
            }
        }

        public bool ShouldSerializeSplineFilter()
        {
            return UseSplineFilter;
        }

        public AxisMapSplineFilter SplineFilter
        {
            get { return _splineFilter; }
            internal set
            {
                if (Equals(_splineFilter, value)) return;
                _splineFilter = value;
                OnPropertyChanged(brv.SplineFilter);
            }
        }

        public Axis SourceAxis
        {
            get { return _sourceAxis; }
            set
            {
                if (_sourceAxis == value) return;
                _sourceAxis = value;
                OnPropertyChanged(brv.IsBound);
                OnSourceAxisChanged();
                OnPropertyChanged(brv.SourceAxis);
            }
        }

        public AxisState SourceAxisState
        {
            get { return _sourceAxisState; }
            internal set
            {
                if (Equals(_sourceAxisState, value)) return;
                _sourceAxisState = value;
                OnPropertyChanged(brv.SourceAxisState);
            }
        }

        public ControllerSourceMapping ControllerSourceMapping
        {
            get { return _controllerSourceMapping; }
            internal set
            {
                if (Equals(_controllerSourceMapping, value)) return;
                _controllerSourceMapping = value;
                OnPropertyChanged(brv.ControllerSourceMapping);
            }
        }

        public bool IsBound => SourceAxis != Axis.None;

        public AxisMap TargetAxisMap
        {
            get { return _targetAxisMap; }
            internal set
            {
                if (Equals(_targetAxisMap, value)) return;
                _targetAxisMap = value;
                OnPropertyChanged(brv.TargetAxisMap);
            }
        }

        public Movement Movement
        {
            get { return _movement; }
            internal set
            {
                if (_movement == value) return;
                _movement = value;
                OnPropertyChanged(brv.Movement);
            }
        }

        public double MinValue
        {
            get { return _minValue; }
            set
            {
                if (_minValue == value) return;
                _minValue = value;
                OnPropertyChanged(brv.HasCorrection);
                UpdateValue();
                OnPropertyChanged(brv.MinValue);
            }
        }

        public double MaxValue
        {
            get { return _maxValue; }
            set
            {
                if (_maxValue == value) return;
                _maxValue = value;
                OnPropertyChanged(brv.HasCorrection);
                UpdateValue();
                OnPropertyChanged(brv.MaxValue);
            }
        }

        public bool HasCorrection => MinValue != 0 || MaxValue != 100 || UseSplineFilter;

        public double Value
        {
            get { return _value; }
            internal set
            {
                if (_value == value) return;
                _value = value;
                OnPropertyChanged(brv.Value);
            }
        }

        public double AveragingWeight
        {
            get { return _averagingWeight; }
            set
            {
                if (_averagingWeight == value) return;
                _averagingWeight = value;
                OnPropertyChanged(brv.Weight);
                OnPropertyChanged(brv.AveragingWeight);
            }
        }

        public double CorrectedValue
        {
            get { return _correctedValue; }
            internal set
            {
                if (_correctedValue == value) return;
                _correctedValue = value;
                OnPropertyChanged(brv.CorrectedValue);
            }
        }

        public double SumWeight
        {
            get { return _sumWeight; }
            set
            {
                if (_sumWeight == value) return;
                _sumWeight = value;
                OnPropertyChanged(brv.Weight);
                OnPropertyChanged(brv.SumWeight);
            }
        }

        public void OnSourceAxisChanged()
        {
            if (SourceAxisState != null)
                System.Windows.WeakEventManager<AxisState, PropertyChangedEventArgs>.RemoveHandler(
                    SourceAxisState, "PropertyChanged", SourceAxisState_PropertyChanged);
            if (SourceAxis != Axis.None)
            {
                SourceAxisState = this.ControllerSourceMapping.ControllerState.GetAxisState(SourceAxis, 0);
                System.Windows.WeakEventManager<AxisState, PropertyChangedEventArgs>.AddHandler(SourceAxisState,
                    "PropertyChanged", SourceAxisState_PropertyChanged);
            }
            else
            {
                SourceAxisState = null;
                Value = 0;
            }
        }

        internal void Dispose()
        {
            if (SourceAxisState != null)
                System.Windows.WeakEventManager<AxisState, PropertyChangedEventArgs>.RemoveHandler(
                    SourceAxisState, "PropertyChanged", SourceAxisState_PropertyChanged);
        }

        private void SourceAxisState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateValue();
        }

        private void UpdateValue()
        {
            if (SourceAxisState != null)
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    Value = AxisHelper.MapAxisValue(SourceAxisState.CurrentValue, this.Movement);
                    CorrectedValue = AxisHelper.Correct(Value, MinValue, MaxValue, UseSplineFilter ? SplineFilter : null);
                    Owner?.AxisUpdated();
                }, System.Windows.Threading.DispatcherPriority.Input);
        }
        #region INotifyPropertyChanged implementation
        [field: NonSerialized]
        [GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
        public event PropertyChangedEventHandler PropertyChanged;

        [GeneratedCode("PropertyChanged.Fody", "4.1.0.0"), System.Diagnostics.DebuggerNonUserCode]
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            var propertyChanged = this.PropertyChanged;
            propertyChanged?.Invoke(this, eventArgs);
        }
        #endregion
    }
}
