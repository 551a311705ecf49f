/*
 * Combines several weighted child axes into one output that can be assigned to a target role.
 * GetOutput either averages the children by weight or sums their weighted percentages, depending
 * on CombinationMode. OutputValue is set without notification, and RefreshUI copies it, along with
 * each child's value, into the UI values.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models.MapperAssistant;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    [AddINotifyPropertyChangedInterface]
    public class InputAxisCombinationsMap : IRoleAssignable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<string> TargetRoleChanged;

        protected virtual void RaisePropertyChanged(object source, string propertyName)
        {
            PropertyChanged?.Invoke(source, new PropertyChangedEventArgs(propertyName));
        }

        private string _TargetRole;
        public string TargetRole
        {
            get => _TargetRole;
            set
            {
                if(string.Equals(_TargetRole, value, System.StringComparison.Ordinal))
                    return;

                _TargetRole = value;
                // The cached flag is updated and TargetRoleChanged fires before PropertyChanged is
                // raised for TargetRole.
                OnTargetRoleChanged();

                RaisePropertyChanged(this, nameof(TargetRole));
            }
        }

        /// <summary>
        /// Set only by OnTargetRoleChanged, so HasRoleAssigned is false for a null, empty or
        /// whitespace role.
        /// </summary>
        bool TargetRoleIsNotNull;
        public void OnTargetRoleChanged()
        {
            TargetRoleIsNotNull = !string.IsNullOrWhiteSpace(TargetRole);
            TargetRoleChanged?.Invoke(this, this.TargetRole);
        }

        [JsonIgnore]
        public bool HasRoleAssigned => TargetRoleIsNotNull;

        [JsonIgnore]
        public double OutputValue { get; set; }

        double _UIOutputValue = 0;
        [JsonIgnore]
        public double UIOutputValue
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

        public void RefreshUI()
        {
            UIOutputValue = OutputValue;
            foreach (var axis in ChildAxis)
                axis.RefreshUI();
        }

        internal double GetOutput()
        {
            // Average divides the weighted sum by the total weight: outputs 0.2 and 0.8 with
            // weights 1 and 3 give (0.2+2.4)/4 = 0.65. With no children this is 0/1 = 0, and if
            // all weights are zero the double division gives NaN or infinity. Any other mode
            // treats weights as percentages: weights 50 and 50 on 0.4 and 0.6 give 0.5.
            if (CombinationMode == CombinationMode.Average)
            {
                var sumWeights = ChildAxis.Select(i => i.Weight).DefaultIfEmpty(1).Sum();
                return ChildAxis.Select(i => i.OutputValue * i.Weight).DefaultIfEmpty(0).Sum() / sumWeights;
            }
            else
                return ChildAxis.Select(i => i.OutputValue * i.Weight / 100).DefaultIfEmpty(0).Sum();
        }

        CombinationMode _CombinationMode;
        public CombinationMode CombinationMode
        {
            get => _CombinationMode;
            set
            {
                if (_CombinationMode == value)
                    return;
                _CombinationMode = value;
                RaisePropertyChanged(this, nameof(CombinationMode));
            }
        }

        public ObservableCollection<GroupedAxisMap> ChildAxis { get; } = new ObservableCollection<GroupedAxisMap>();
    }
}
