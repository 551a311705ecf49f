/*
 * Loads an RTF file into the dialog's rich text box and shows it with an OK button; ShowHelp
 * builds the dialog from a path and awaits it.
 */
using SimHub.Plugins.UI;
using SimHubWPF.Controls;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;

namespace SimHubWPF.Controls
{
    public partial class RTFViewerDialog: SHDialogContentBase
    {
        public RTFViewerDialog()
        {
            InitializeComponent();
            this.ShowOk = true;
        }

        /// <summary>
        /// Chaining to the parameterless constructor runs InitializeComponent first, so rtb exists
        /// before the text range is taken from it.
        /// </summary>
        public RTFViewerDialog(string rtfPath) : this()
        {
            // If the help file is missing, the dialog shows nothing instead of throwing.
            TextRange textRange = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
            if (File.Exists(rtfPath))
            using (FileStream fileStream = new FileStream(rtfPath, FileMode.Open, FileAccess.Read))
            {
                // The range spans the whole document, so loading replaces all of its content with
                // the parsed RTF.
                textRange.Load(fileStream, System.Windows.DataFormats.Rtf);
                fileStream.Close();
            }
        }

        /// <summary>
        /// A relative path such as the help folder one resolves against the current directory.
        /// </summary>
        public async static Task ShowHelp(FrameworkElement source, string rtfPath)
        {
            var dialog = new RTFViewerDialog(rtfPath);
            await dialog.ShowDialogAsync(source, DialogOptions.None);
        }

    }
}
