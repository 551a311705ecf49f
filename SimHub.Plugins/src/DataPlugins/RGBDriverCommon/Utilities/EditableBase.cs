/*
 * Base class for editable settings objects. It raises PropertyChanged by name or from a property
 * expression, and builds its editing control lazily on first access.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Controls;

using Newtonsoft.Json;

#nullable enable
namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.Utilities
{
    public abstract class EditableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void NotifyPropertyChanged(string propertyName) => OnPropertyChanged(propertyName);

        /// <summary>
        /// Raises the change of the property the expression reads, e.g. Notify(() => Gain).
        /// </summary>
        protected void Notify<T>(Expression<Func<T>> property)
        {
            // The lambda body must be a direct member access, as in () => Gain; an expression such
            // as () => a + b fails the cast with an InvalidCastException.
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        private UserControl? _editControl;

        /// <summary>
        /// Kept out of JSON, so Json.NET never reads this getter and never builds a UI control
        /// while serializing.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public UserControl EditControl
        {
            get
            {
                // Built on the first read and then reused for the life of the object.
                _editControl = _editControl ?? GetEditControl();
                return _editControl;
            }
        }

        protected abstract UserControl GetEditControl();
    }
}
