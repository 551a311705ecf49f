/*
 * Provides open and save dialogs that hand a remember key and a starting directory to the generic
 * SHFileDialog base, which takes the wrapped dialog type. Each one also has a constructor that
 * builds the directory from a special folder plus path segments.
 */
using SimHub.Plugins.FileDialogs;
using System;
using System.IO;

namespace Microsoft.Win32
{
    public class SHOpenFileDialog : SHFileDialog<OpenFileDialog>
    {
        public SHOpenFileDialog(string rememberKey, string defaultDirectory = null) : base(rememberKey, defaultDirectory)
        {
        }

        /// <summary>
        /// The segments are joined first and then appended to the resolved folder, so Desktop with
        /// "a","b" starts in Desktop\a\b. No segments yields just the folder.
        /// </summary>
        public SHOpenFileDialog(string rememberKey, Environment.SpecialFolder folder, params string[] paths) : base(rememberKey, System.IO.Path.Combine(Environment.GetFolderPath(folder), System.IO.Path.Combine(paths)))
        {
        }
    }

    public class SHSaveFileDialog : SHFileDialog<SaveFileDialog>
    {
        public SHSaveFileDialog(string rememberKey, string defaultDirectory = null) : base(rememberKey, defaultDirectory)
        {
        }

        public SHSaveFileDialog(string rememberKey, Environment.SpecialFolder folder, params string[] paths) : base(rememberKey, System.IO.Path.Combine(Environment.GetFolderPath(folder), System.IO.Path.Combine(paths)))
        {
        }
    }
}
