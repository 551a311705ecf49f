/*
 * Provides a reusable control for editing one TranslationWrapper, exposed through the bindable
 * CurrentItem dependency property. Each button writes into CurrentItem.LocalizedText from a
 * different source: the Google or DeepL suggestion, a selected or double-clicked similar entry, or
 * a sentence-cased copy of the current text. Setting or removing the DeepL key goes through the
 * wrapper's AssistantModel and then asks the wrapper for a fresh automatic translation. Quick edit
 * opens another instance of this control in a dialog, bound to the clicked row's wrapper.
 */
using SimHub.Plugins.UI;
using SimHub.Plugins.Styles;
using SimHubWPF.Translator.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SimHubWPF.Translator
{
    /// <summary>
    /// Interaction logic for TranslatorAssistantItem.xaml
    /// </summary>
    public partial class TranslatorAssistantItem : UserControl
    {
        public TranslatorAssistantItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Backed by the dependency property below, so XAML can bind it; its default is null.
        /// </summary>
        public TranslationWrapper CurrentItem
        {
            get { return (TranslationWrapper)GetValue(CurrentItemProperty); }
            set { SetValue(CurrentItemProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CurrentItem.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CurrentItemProperty =
            DependencyProperty.Register("CurrentItem", typeof(TranslationWrapper), typeof(TranslatorAssistantItem), new PropertyMetadata(null));

        /// <summary>
        /// Uses the same steps as TranslatorAssistant.ToSentenceCase: "  HELLO THERE" becomes
        /// "Hello there", with leading digits or punctuation skipped before the capital letter.
        /// </summary>
        public static string ToSentenceCase(string input, System.Globalization.CultureInfo culture = null)
        {
            // Check for empty string.  
            if (string.IsNullOrWhiteSpace(input))
            {
                return input;
            }

            if(culture == null)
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
            if(startIndex >= result.Length)
            {
                return result;
            }
            return result.Substring(0, startIndex) + culture.TextInfo.ToUpper(result[startIndex].ToString()) + result.Substring(startIndex + 1);
        }

        private void gtranslate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Leaves LocalizedText unchanged when there is no item or no Google suggestion.
            if(CurrentItem != null && CurrentItem.AutomaticTranslationText != null)
            {
                CurrentItem.LocalizedText = CurrentItem.AutomaticTranslationText;
            }
        }

        private void listBoxItem_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var translationWrapper = (sender as FrameworkElement).GetDataContext<TranslationWrapper>();
            // Copies the text of the double-clicked list entry, taken from that row's DataContext,
            // into the item being edited.
            CurrentItem.LocalizedText = translationWrapper.LocalizedText;
        }

        private void loadsimilar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The as cast yields null when nothing is selected, and in that case nothing changes.
            var similar = this.lstSimilar.SelectedItem as TranslationWrapper;
            if (similar != null)
            {
                this.CurrentItem.LocalizedText = similar.LocalizedText;
            }
        }

        private void MarkReviewed_click(object sender, System.Windows.RoutedEventArgs e)
        {
            CurrentItem.MarkReviewed();
        }

        private void ToSentenseCase_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Empty text is skipped, since sentence casing would not change it.
            if(!string.IsNullOrEmpty(CurrentItem.LocalizedText))
            {
                CurrentItem.LocalizedText = ToSentenceCase(CurrentItem.LocalizedText);
            }
        }

        private void deepltranslate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Leaves LocalizedText unchanged when there is no item or no DeepL suggestion.
            if (CurrentItem != null && CurrentItem.AutomaticTranslationTextDeepl != null)
            {
                CurrentItem.LocalizedText = CurrentItem.AutomaticTranslationTextDeepl;
            }
        }


        private async void SetDeeplapikey(object sender, RoutedEventArgs e)
        {
            var dialog = new SimHub.Plugins.OutputPlugins.EditorControls.SimpleNameInput("Deepl Api Key");
            // The key is changed only when the dialog closes with OK, and the new key is then used
            // to request the suggestion again.
            if(await dialog.ShowDialogWindowAsync(this, SimHub.Plugins.UI.DialogOptions.Ok) == System.Windows.Forms.DialogResult.OK)
            {
                CurrentItem.AssistantModel.DeepLApiKey = dialog.Value;
                CurrentItem?.GetAutomaticTranslation();
            }
        }

        private async void RemoveDeeplapikey(object sender, RoutedEventArgs e)
        {
            // Clears the key only after a Yes confirmation, then re-requests the automatic
            // translation without it.
            if(await SHMessageBox.Show("Are you sure to want to remove the Deepl api key ?", "Remove api key", MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                CurrentItem.AssistantModel.DeepLApiKey = null;
                CurrentItem?.GetAutomaticTranslation();
            }
        }

        private async void QuickEditClick(object sender, RoutedEventArgs e)
        {
            var translationWrapper = (sender as FrameworkElement).GetDataContext<TranslationWrapper>();
            // The nested control is bound to the row's own wrapper instance, so edits made in the
            // dialog apply directly to that row with no copy-back.
            var dialog = new SHDialogContentBase() { Content = new TranslatorAssistantItem() {CurrentItem = translationWrapper }, Width = 1400, ShowOk = true };
            await dialog.ShowDialogAsync(this, DialogOptions.Ok);
        }
    }
}
