/*
 * Extends the int adapter with a disabled state stored as the text "-1". Enabled toggles the entry
 * between "-1" and its default value. PinValue falls back to the default whenever the pin is
 * disabled or its text is not an integer.
 */
using System.Linq;

namespace TemplateFiller
{
    public class PinAdapter : IntAdapter
    {
        public PinAdapter(TemplateEntry entry) : base(entry)
        {
        }

        /// <summary>
        /// A negative Min, such as -1, lets the pin be switched off.
        /// </summary>
        public bool CanBeDisabled => this.Min < 0;

        public bool Enabled
        {
            get => this.entry.Value != "-1";
            set
            {
                if (Enabled == value) return;
                if (value)
                {
                    this.entry.Value = this.entry.DefaultValue;
                }
                else
                {
                    this.entry.Value = "-1";
                }
                // PinValue is announced as well, since disabling makes it read as the default
                // rather than the last stored number.
                RaisePropertyChanged(PropertyChangeArgs.PinValue);
                RaisePropertyChanged(PropertyChangeArgs.Enabled);
            }
        }

        public int PinValue
        {
            get
            {
                if (!Enabled)
                {
                    return int.Parse(entry.DefaultValue);
                }
                var v = this.entry.Value;
                if (!int.TryParse(v, out var i))
                {
                    return int.Parse(entry.DefaultValue);
                }
                return int.Parse(this.entry.Value);
            }
            set
            {
                if (PinValue == value) return;
                this.entry.Value = value.ToString();
                RaisePropertyChanged(PropertyChangeArgs.PinValue);
            }
        }
    }
}
