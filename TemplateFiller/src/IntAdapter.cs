/*
 * Presents an entry as an int, parsed with the current culture. A write stores the parsed number's
 * text, so " 7" becomes "7". Unparsable input such as "1.5" is stored as "0", and unparsable
 * stored text reads as 0.
 */
namespace TemplateFiller
{
    public class IntAdapter : AdapterBase
    {
        public IntAdapter(TemplateEntry entry) : base(entry)
        {
        }

        public int Min => this.entry.Min;

        public int? Max => this.entry.Max;

        protected override void SetValue(object value)
        {
            if (int.TryParse(value.ToString(), out int iValue))
            {
                this.entry.Value = iValue.ToString();
            }
            else
            {
                this.entry.Value = "0";
            }
        }

        protected override object GetValue()
        {
            if (int.TryParse(this.entry.Value, out int iValue))
            {
                return iValue;
            }
            else
            {
                return 0;
            }
        }

        public int IntValue
        {
            // The cast holds because GetValue always returns a boxed int.
            get => (int)this.GetValue();
            set
            {
                if (IntValue == value) return;
                SetValue(value.ToString());
                RaisePropertyChanged(PropertyChangeArgs.IntValue);
            }
        }
    }

}
