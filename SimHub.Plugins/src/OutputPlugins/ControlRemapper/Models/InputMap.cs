// Written for the control remapper: the base of every mapped input and output (buttons,
// POV directions, axes, keys); no file declared it. Built from its callers (AxisMap, ButtonInputMap,
// the role lists of ControlMapperInterface and the web controller, MapperAssitantRoleModel).
using System.ComponentModel;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    /// <summary>
    /// One input or output of a mapping, bound to a target role by name. An empty role means the
    /// item is not mapped.
    /// </summary>
    public abstract class InputMap : INotifyPropertyChanged, IRoleAssignable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _TargetRole;

        public string TargetRole
        {
            get => _TargetRole;
            set
            {
                if (_TargetRole == value)
                    return;
                _TargetRole = value;
                OnTargetRoleChanged();
                RaisePropertyChanged(this, nameof(TargetRole));
                RaisePropertyChanged(this, nameof(HasRoleAssigned));
            }
        }

        public virtual void OnTargetRoleChanged()
        {
        }

        [JsonIgnore]
        public bool HasRoleAssigned => !string.IsNullOrWhiteSpace(TargetRole);

        [JsonIgnore]
        public abstract string InputName { get; }

        /// <summary>
        /// Copies the values computed by the worker into the properties the screens bind to.
        /// </summary>
        public virtual void RefreshUI()
        {
        }

        protected void RaisePropertyChanged(object sender, string propertyName)
        {
            PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            RaisePropertyChanged(this, propertyName);
        }

        /// <summary>
        /// The short text put before an input name to show how its press is transformed, e.g.
        /// "LongPress " for a long press; nothing for a plain press.
        /// </summary>
        public static string GetPressTypePrefix(PressType pressType, bool withSeparator)
        {
            if (pressType == PressType.During)
                return string.Empty;
            return pressType.ToString() + (withSeparator ? " " : string.Empty);
        }
    }
}
