using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace SimHub.Plugins.FileDialogs
{
    /// <summary>
    /// A file dialog that opens in the folder last used under the same remember key (in this run),
    /// or in the default directory the first time.
    /// </summary>
    public class SHFileDialog<T> where T : FileDialog, new()
    {
        /// <summary>
        /// A static field in a generic class exists once per T, so open dialogs and save dialogs
        /// keep separate folder memories.
        /// </summary>
        private static readonly Dictionary<string, string> lastDirectories = new Dictionary<string, string>();
        private readonly T dialog = new T();
        private readonly string rememberKey;
        private readonly string defaultDirectory;

        public SHFileDialog(string rememberKey, string defaultDirectory)
        {
            this.rememberKey = rememberKey;
            this.defaultDirectory = defaultDirectory;
        }

        public string Filter
        {
            get => dialog.Filter;
            set => dialog.Filter = value;
        }

        public string FileName
        {
            get => dialog.FileName;
            set => dialog.FileName = value;
        }

        public bool? ShowDialog()
        {
            // The dictionary is shared by every instance with the same T, hence the lock.
            lock (lastDirectories)
            {
                dialog.InitialDirectory = lastDirectories.TryGetValue(rememberKey, out var last) ? last : defaultDirectory;
            }
            // The lock is not held while the modal dialog is open.
            var result = dialog.ShowDialog();
            if (result == true)
            {
                lock (lastDirectories)
                {
                    // The folder is remembered only when the user confirms. Cancelling keeps the
                    // previous one.
                    lastDirectories[rememberKey] = Path.GetDirectoryName(dialog.FileName);
                }
            }
            return result;
        }
    }
}
