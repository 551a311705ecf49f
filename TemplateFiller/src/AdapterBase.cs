/*
 * Wraps a TemplateEntry for data binding. Value reads and writes the entry's string Value through
 * the virtual GetValue and SetValue, which subclasses override to parse and format typed values.
 * PropertyChanged is raised only when the new value differs from the current one.
 */
using System;
using System.ComponentModel;

namespace TemplateFiller
{
    public class AdapterBase : INotifyPropertyChanged
    {
        protected TemplateEntry entry;

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual bool IsActive => true;

        public AdapterBase(TemplateEntry entry)
        {
            this.entry = entry;
        }

        protected virtual object GetValue()
        {
            return this.entry.Value;
        }

        protected virtual void SetValue(object value)
        {
            // A null assignment leaves the stored string unchanged, yet PropertyChanged is still
            // raised when the value differed.
            if (value != null)
            {
                this.entry.Value = value.ToString();
            }
        }

        public object Value
        {
            get => this.GetValue();
            set
            {
                if (object.Equals(Value, value)) return;
                this.SetValue(value);
                RaisePropertyChanged(PropertyChangeArgs.Value);
            }
        }

        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
