/*
 * Shows an RTF help file in a dialog with an OK button. The static helper builds the dialog from a
 * file path, the constructor loads that file's RTF content into the rich text box, and the helper
 * then awaits showing it from the calling element.
 */
using SimHub.Plugins.UI;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Logique d'interaction pour RTFViewerDialog.xaml
    /// </summary>
    public partial class RTFViewerDialog : SHDialogContentBase
    {
        public RTFViewerDialog()
        {
            InitializeComponent();
            ShowOk = true;
        }
        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent creates rtb before the
        /// file is loaded.
        /// </summary>
        public RTFViewerDialog(string rtfPath)
            : this()
        {
            // The range spans the whole document, so Load replaces all existing content with the
            // file's RTF.
            TextRange range = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);

            // If the help file is missing, the dialog shows blank content instead of throwing.
            if (File.Exists(rtfPath))
            using (FileStream fStream = new FileStream(rtfPath, FileMode.Open, FileAccess.Read))
            {
                range.Load(fStream, DataFormats.Rtf);
                fStream.Close();
            }
        }

        public static async Task ShowHelp(FrameworkElement source, string rtfPath)
        {
            await new RTFViewerDialog(rtfPath).ShowDialogAsync(source);
        }
    }
}
