/*
 * Holds the global default width limit, 1400, and whether it applies, true. Each setter raises
 * PropertyChanged only when the new value differs from the current one, so listeners such as
 * SHLimitedWidthSection recompute only on real changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.Styles
{
    public class SHLimitedWidthSectionConfiguration : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public double DefaultWidthLimit
        {
            get => this.defaultWidthLimit;
            set
            {
                // The comparison is an exact double equality; assigning the current value raises
                // nothing.
                if (this.defaultWidthLimit == value)
                {
                    return;
                }

                this.defaultWidthLimit = value;
                this.OnPropertyChanged(nameof(DefaultWidthLimit));
            }
        }

        public bool Enabled
        {
            get => this.enabled;
            set
            {
                if (this.enabled == value)
                {
                    return;
                }

                this.enabled = value;
                this.OnPropertyChanged(nameof(Enabled));
            }
        }

        private double defaultWidthLimit = 1400;
        private bool enabled = true;

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
