/*
 * Holds observable UI state for one motion effect: the last result, per-axis component values,
 * activity figures, the last in and out values, and ComponentChart entries with per-axis chart
 * streams. Setters are internal, so only code in the same assembly updates them. Most setters go
 * through SetField or IncrementalSetField, which store the value and raise PropertyChanged under
 * the calling property's name only when it differs. LastEffectResult and AxisValues are plain
 * auto-properties and raise no notification, unlike LastEffectResultUI.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Render;
using TaltaZa.Extensions;

namespace Simhub.Plugins.Motion.Models
{
    public class MotionEffectState: INotifyPropertyChanged
    {
        public IMotionState LastEffectResult { get; internal set; }
        public IMotionState LastEffectResultUI { get => m_LastEffectResultUI; 
            internal set => SetField(ref m_LastEffectResultUI, value); }
        public List<MotionEffectComponent> AxisValues { get; internal set; }

        public double ActivityValue { get => m_ActivityValue;
            internal set => IncrementalSetField(ref m_ActivityValue, value); }
        public Queue<double> ActivityValueQueue
        {
            get => m_ActivityValueQueue;
            // This notifies only when a different queue instance is assigned; enqueuing into the
            // existing queue raises nothing.
            internal set { SetField(ref m_ActivityValueQueue, value); }
        }
        public double AbsActivityValue { get => m_AbsActivityValue;
            internal set => IncrementalSetField(ref m_AbsActivityValue, value); }

        public double AbsActivityValuePeak { get => m_AbsActivityValuePeak;
            internal set => IncrementalSetField(ref m_AbsActivityValuePeak, value); }

        public double LastInValue { get => m_LastInValue;
            internal set => IncrementalSetField(ref m_LastInValue, value); }
        public double LastOutValue { get => m_LastOutValue;
            internal set => IncrementalSetField(ref m_LastOutValue, value); }

        public ObservableCollection<ComponentChart> Axis { get; } = new ObservableCollection<ComponentChart>();

        IMotionState m_LastEffectResultUI;
        double m_ActivityValue;
        double m_AbsActivityValue;
        double m_AbsActivityValuePeak;
        double m_LastInValue;
        double m_LastOutValue;
        Queue<double> m_ActivityValueQueue = new Queue<double>();


        public AdvancedChartRenderController ChartController { get;} = new AdvancedChartRenderController();


        #region INotifyPropertyChanged

        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Uses object.Equals, so reference types compare through their Equals override and null
        /// equals null. The property name comes from the calling setter through CallerMemberName.
        /// </summary>
        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
                return;

            field = value;
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// The comparison is exact, so any change, however small, notifies. NaN never equals
        /// itself, so assigning NaN again notifies every time.
        /// </summary>
        private void IncrementalSetField(ref double field, double value, [CallerMemberName] string propertyName = null)
        {
            if (field == value)
                return;

            field = value;
            OnPropertyChanged(propertyName);
        }

        #endregion
    }


    /// <summary>
    /// Pairs an axis and a target with three chart streams named Input, Smoothed and Output, each
    /// created once per instance.
    /// </summary>
    public class ComponentChart
    {
        public MotionAxis MotionAxis {get; set;}
        public MotionTarget MotionTarget {get; set;}

        public SimpleStreamChartPointsCollection AxisInputChartPoints { get; } = new SimpleStreamChartPointsCollection() {Name = "Input"};
        
        public SimpleStreamChartPointsCollection AxisOutputChartPoints { get; } = new SimpleStreamChartPointsCollection() {Name = "Smoothed"};
         
        public SimpleStreamChartPointsCollection AxisScaledChartPoints { get; } = new SimpleStreamChartPointsCollection() {Name = "Output"};
    }
}
