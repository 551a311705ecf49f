/*
 * A named formula function with its call syntax and description, shown in the function list. Each
 * property raises PropertyChanged only when its value really changes. Values are compared
 * ordinally, so a change in letter case alone counts as a change. The constructor sets all three
 * values through the properties. The event's backing field is excluded from serialization.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI
{
    public class FormulaPropertyEntry : INotifyPropertyChanged
    {
        /// <summary>
        /// This runs before any handler can be attached, so these assignments only store the
        /// values.
        /// </summary>
        public FormulaPropertyEntry(string Name, string syntax, string description)
        {
            this.Name = Name;
            Syntax = syntax;
            Description = description;
        }

        public string Name
        {
            get =>
                _name;
            set
            {
                // Ordinal comparison treats null and an empty string as different, so going from
                // one to the other raises the event.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;

                _name = value;
                OnPropertyChanged();
            }
        }

        public string Syntax
        {
            get =>
                _syntax;
            set
            {
                if (string.Equals(_syntax, value, StringComparison.Ordinal))
                    return;

                _syntax = value;
                OnPropertyChanged();
            }
        }

        public string Description
        {
            get =>
                _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                    return;

                _description = value;
                OnPropertyChanged();
            }
        }

        private string _name;
        private string _syntax;
        private string _description;

        /// <summary>
        /// Keeps subscribed handlers out of binary serialization of the entry.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
