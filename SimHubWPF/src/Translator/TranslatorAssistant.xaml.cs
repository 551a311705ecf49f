/*
 * Hosts the window for stepping through translations held by a TranslatorAssistantModel, which
 * becomes the DataContext for the XAML bindings. Navigation, save, copy-from-suggestion and export
 * actions all forward to the model. On closing, an unsaved model triggers a Yes/No save prompt.
 * Export asks for a .resx path and reports success or the exception message in a message box.
 */
using SimHub.Plugins.UI;
using SimHubWPF.Translator.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace SimHubWPF.Translator
{
    /// <summary>
    /// Interaction logic for TranslatorAssistant.xaml
    /// </summary>
    public partial class TranslatorAssistant : SHMetroWindow
    {
        public TranslatorAssistant()
        {
            InitializeComponent();
            this.Closing += Translator_Closing;
        }

        /// <summary>
        /// No cancel option is offered and e.Cancel is never set, so answering No closes the window
        /// and discards the unsaved changes.
        /// </summary>
        private void Translator_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Model.Modified)
            {
                if (MessageBox.Show(this, "Do you want to save translations ?", "Save", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Model.Save();
                }
            }
        }

        /// <summary>
        /// Trims the input, lowercases all of it with the culture's rules, then uppercases the
        /// first letter and leaves any leading non-letters as they are: "  42 HELLO World " becomes
        /// "42 Hello world". Null or whitespace-only input is returned untrimmed, and a string with
        /// no letters comes back trimmed and lowercased.
        /// </summary>
        public static string ToSentenceCase(string input, System.Globalization.CultureInfo culture = null)
        {
            // Check for empty string.  
            if (string.IsNullOrWhiteSpace(input))
            {
                return input;
            }
            if (culture == null)
            {
                culture = System.Globalization.CultureInfo.CurrentCulture;
            }
            // Return char and concat substring.
            input = input.Trim();
            string result = culture.TextInfo.ToLower(input);
            int startIndex = 0;

            while (startIndex < result.Length && !char.IsLetter(result[startIndex]))
            {
                startIndex++;
            }
            if (startIndex >= result.Length)
            {
                return result;
            }
            return result.Substring(0, startIndex) + culture.TextInfo.ToUpper(result[startIndex].ToString()) + result.Substring(startIndex + 1);
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent and attaches the Closing handler before
        /// Model and DataContext are set.
        /// </summary>
        public TranslatorAssistant(TranslatorMainModel model) : this()
        {
            Model = new TranslatorAssistantModel(model.MainLanguage, model.TargetLanguage, model.Translations, model.Culture, null);
            this.DataContext = Model;
        }

        public TranslatorAssistant(TranslatorAssistantModel model) : this()
        {
            Model = model;
            this.DataContext = Model;
        }


        public TranslatorAssistantModel Model { get; }

        private void txtTranlate_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return && e.SystemKey.HasFlag(Key.LeftCtrl))
            {
                // Marked handled first, so the Return keystroke does not also reach the text box
                // as a line break.
                e.Handled = true;
                Model.Next();
            }
        }

        private void next_Click(object sender, RoutedEventArgs e)
        {
            Model.Next();
        }

        private void previous_Click(object sender, RoutedEventArgs e)
        {
            Model.Previous();
        }

        private void gtranslate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Copies only when a suggestion exists, so a missing automatic translation never
            // clears text already entered.
            if (Model.CurrentTranslation != null && Model.CurrentTranslation.AutomaticTranslationText != null)
            {
                Model.CurrentTranslation.LocalizedText = Model.CurrentTranslation.AutomaticTranslationText;
            }
        }

        private void SHListRow_DoubleClick(object sender, RoutedEventArgs e)
        {
            // The double-clicked row's wrapper becomes the model's current item.
            var translationWrapper = (sender as FrameworkElement).GetDataContext<TranslationWrapper>();
            Model.SetCurrent(translationWrapper);
        }

        private void Save_click(object sender, RoutedEventArgs e)
        {
            Model.Save();
        }

        private void Export_click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new Microsoft.Win32.SaveFileDialog()
                {
                    Title = "Export consolidated .resx file",
                    Filter = "RESX files (*.resx)|*.resx|All files (*.*)|*.*",
                    DefaultExt = ".resx",
                    FileName = System.IO.Path.GetFileName(Model.TargetLanguage.Filename)
                };
                if (dialog.ShowDialog() == true)
                {
                    // Any exception from the dialog or Export lands in the catch below and is
                    // shown to the user instead of propagating; dismissing the dialog does
                    // nothing.
                    Model.Export(dialog.FileName);
                    MessageBox.Show(
                        "Export completed:\n\n" + dialog.FileName,
                        "Export Successful",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                    );
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Failed to export the file.\n\n" + ex.Message,
                    "Export Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
            }
        }
    }
}
