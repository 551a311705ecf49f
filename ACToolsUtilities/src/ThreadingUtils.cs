/*
 * Shares one WinForms Control as an ISynchronizeInvoke for marshalling calls onto the thread that
 * created it.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace ACToolsUtilities
{
    public class ThreadingUtils
    {
        public static readonly ISynchronizeInvoke SynchronisingObject = new Control();
    }
}
