using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using System;
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// Represents a variable that results to the evaluation of <see cref="ExpressionValue"/>.
    /// </summary>
    public class DashboardFormulaVariable : INotifyPropertyChanged
    {
        /// <summary>
        /// New variables default to the name "var".
        /// </summary>
        private string _VariableName = "var";
        private object _CurrentValue;
        private bool _Evaluated;
        private bool _EvaluateOnlyOnce;
        /// <summary>
        /// A parent dashboard variable with the same name takes over by default unless this flag is
        /// turned off.
        /// </summary>
        private bool _OverrideWithParentDashboardVariableWhenAvailable = true;
        private bool _IsEditMode;
        private ExpressionValue _ValueExpression = "";
        private bool _EvaluateBeforeScreenRoles;

        /// <summary>
        /// Gets/Sets the variable name.
        /// </summary>
        public string VariableName
        {
            get => _VariableName;
            set
            {
                // Ordinal comparison, so names that differ only in case count as different names.
                if (string.Equals(_VariableName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _VariableName = value;
                OnPropertyChanged(nameof(VariableName));
            }
        }

        /// <summary>
        /// Gets the last value of the variable
        /// </summary>
        [JsonIgnore]
        public object CurrentValue
        {
            get => this._CurrentValue;
            set
            {
                // Equals is object equality; boxed numbers of different types, for example 1 and
                // 1.0, count as different and raise an event.
                if (Equals(_CurrentValue, value))
                {
                    return;
                }
                this._CurrentValue = value;
                OnPropertyChanged(nameof(CurrentValue));
            }
        }

        /// <summary>
        /// Determines if the value is avaluated
        /// </summary>
        [JsonIgnore]
        public bool Evaluated
        {
            get => _Evaluated;
            set
            {
                if (_Evaluated == value)
                {
                    return;
                }
                _Evaluated = value;
                OnPropertyChanged(nameof(Evaluated));
            }
        }

        /// <summary>
        /// Determines if the formula should only be evaluated only once
        /// </summary>
        public bool EvaluateOnlyOnce
        {
            get => _EvaluateOnlyOnce;
            set
            {
                if (_EvaluateOnlyOnce == value)
                {
                    return;
                }
                _EvaluateOnlyOnce = value;
                OnPropertyChanged(nameof(EvaluateOnlyOnce));
            }
        }

        /// <summary>
        /// Determines if the value should be overriden by a dashboard variable if found.
        /// </summary>
        public bool OverrideWithParentDashboardVariableWhenAvailable
        {
            get => _OverrideWithParentDashboardVariableWhenAvailable;
            set
            {
                if (_OverrideWithParentDashboardVariableWhenAvailable == value)
                {
                    return;
                }
                _OverrideWithParentDashboardVariableWhenAvailable = value;
                OnPropertyChanged(nameof(OverrideWithParentDashboardVariableWhenAvailable));
            }
        }

        /// <summary>
        /// Gets/sets if the edit mode is active
        /// </summary>
        [JsonIgnore]
        public bool IsEditMode
        {
            get => _IsEditMode;
            set
            {
                if (_IsEditMode == value)
                {
                    return;
                }
                _IsEditMode = value;
                OnPropertyChanged(nameof(IsEditMode));
            }
        }

        /// <summary>
        /// Gets/Sets the <see cref="ExpressionValue"/> to evaluate for setting the variable's value.
        /// </summary>
        public ExpressionValue ValueExpression
        {
            get => _ValueExpression;
            set
            {
                if (Equals(_ValueExpression, value))
                {
                    return;
                }
                _ValueExpression = value;
                OnPropertyChanged(nameof(ValueExpression));
            }
        }
        /// <summary>
        /// Determines if the variable should be evaluated before the screen roles
        /// </summary>
        public bool EvaluateBeforeScreenRoles
        {
            get => _EvaluateBeforeScreenRoles;
            set
            {
                if (_EvaluateBeforeScreenRoles == value)
                {
                    return;
                }
                _EvaluateBeforeScreenRoles = value;
                OnPropertyChanged(nameof(EvaluateBeforeScreenRoles));
            }
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
