// Written for the control remapper: the key (with its modifiers) that a keyboard output
// sends; no file declared it. Built on the keyboard emulator's KeyboardEmulatorPluginKey (062) from
// its callers, KeyboardEmulationMap and KeyboardOutput.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SimHub.Plugins.KeyboardEmulator;

namespace SimHub.Plugins.KeyboardEmulation
{
    /// <summary>
    /// KeyCode holds the key and its modifier flags (Keys.Control | Keys.A).
    /// </summary>
    public class KeyboardEmulatorKey : KeyboardEmulatorPluginKey, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public new Keys? KeyCode
        {
            get => base.KeyCode;
            set
            {
                base.KeyCode = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(KeyCode)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TextDescription)));
            }
        }

        /// <summary>
        /// E.g. "Ctrl+Shift+F5"; "None" when no key is set.
        /// </summary>
        public string TextDescription
        {
            get
            {
                if (KeyCode == null)
                    return "None";
                var parts = new List<string>();
                var code = KeyCode.Value;
                if ((code & Keys.Control) == Keys.Control) parts.Add("Ctrl");
                if ((code & Keys.Alt) == Keys.Alt) parts.Add("Alt");
                if ((code & Keys.Shift) == Keys.Shift) parts.Add("Shift");
                parts.Add((code & Keys.KeyCode).ToString());
                return string.Join("+", parts);
            }
        }

        /// <summary>
        /// The keys to hold, modifiers first (as their left-hand keys), then the key itself.
        /// </summary>
        public IEnumerable<Keys> GetKeyCodes()
        {
            if (KeyCode == null)
                yield break;
            var code = KeyCode.Value;
            if ((code & Keys.Control) == Keys.Control) yield return Keys.LControlKey;
            if ((code & Keys.Alt) == Keys.Alt) yield return Keys.LMenu;
            if ((code & Keys.Shift) == Keys.Shift) yield return Keys.LShiftKey;
            var key = code & Keys.KeyCode;
            if (key != Keys.None)
                yield return key;
        }
    }
}
