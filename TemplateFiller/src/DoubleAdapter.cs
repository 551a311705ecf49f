/*
 * Presents an entry as a double. Values are stored as invariant-culture text; text that doesn't
 * parse is read as 0 and written as "0". Min, Max and Decimals come from the entry and give the
 * editor's range and display format.
 */
using System;
using System.Globalization;
using System.Linq;

namespace TemplateFiller
{
    public class DoubleAdapter : AdapterBase
    {
        public DoubleAdapter(TemplateEntry entry) : base(entry)
        {
        }

        public double Min => this.entry.dMin;

        public double? Max => this.entry.dMax;

        protected override void SetValue(object value)
        {
            var sValue = Convert.ToString(value, CultureInfo.InvariantCulture);
            // NumberStyles.Any accepts forms like "1,234.5" or "1e3", and these are stored exactly
            // as given rather than normalised.
            if (double.TryParse(sValue, NumberStyles.Any, CultureInfo.InvariantCulture, out _))
            {
                this.entry.Value = sValue;
            }
            else
            {
                this.entry.Value = "0";
            }
        }

        protected override object GetValue()
        {
            if (double.TryParse(this.entry.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double dValue))
            {
                return dValue;
            }
            else
            {
                return 0d;
            }
        }

        public double DoubleValue
        {
            get => (double)this.GetValue();
            set
            {
                if (DoubleValue == value) return;
                SetValue(value.ToString(CultureInfo.InvariantCulture));
                RaisePropertyChanged(PropertyChangeArgs.DoubleValue);
            }
        }

        public int Decimals => this.entry.Decimals ?? 2;

        /// <summary>
        /// Decimals of 3 gives "0.000"; a null entry Decimals falls back to 2, giving "0.00".
        /// </summary>
        public string Format => "0." + new string('0', this.Decimals);
    }
}
