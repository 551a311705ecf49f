/*
 * Calls SLoc.GetValue with fixed keys and null, discarding one result.
 */
namespace WelraLix
{
    [System.Windows.Markup.MarkupExtensionReturnType(typeof(string))]
    public class SLocTest
    {
        protected void test() {
            SLoc.GetValue("Hello", null);
        }
        /// <summary>
        /// Returns the call's result; this key ends with a period.
        /// </summary>
        protected string test2 {
            get { return SLoc.GetValue("Hello2.", null); }
        }
    }
}
