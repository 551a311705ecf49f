/*
 * Maps a template entry's string value to and from a bool, storing true as "1" and false as "0".
 */
namespace TemplateFiller
{
    public class BoolAdapter : AdapterBase
    {
        public BoolAdapter(TemplateEntry entry) : base(entry)
        {

        }
        protected override void SetValue(object res)
        {
            // Any input that is not a boxed true, including null, is stored as "0".
            this.entry.Value = (res is bool && (bool)res) ? "1" : "0";
        }

        protected override object GetValue()
        {
            return this.entry.Value == "1";
        }

        /// <summary>
        /// Only an exact "1" counts as active; "true" or " 1" do not.
        /// </summary>
        public override bool IsActive => this.entry.Value == "1";
    }
}
