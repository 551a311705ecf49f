/*
 * Holds one optional Windows Forms key code, which starts out unset.
 */
using System.Windows.Forms;

namespace SimHub.Plugins.KeyboardEmulator
{
    public class KeyboardEmulatorPluginKey
    {
        /// <summary>
        /// Null is the initial value, meaning no key is set.
        /// </summary>
        public Keys? KeyCode { get; set; } = null;

        public KeyboardEmulatorPluginKey() { }
    }
}
