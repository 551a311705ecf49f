/*
 * Edits translations: the model pairs the default language's first source file with the given
 * language's first file and culture, and the window binds to it. Closing unsubscribes the model
 * and offers to save when it changed. The assistant works on the same model while this window is
 * hidden.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using SimHubWPF.Translator.Controls;
using SimHubWPF.Translator.Models;

using WelraLix;

namespace SimHubWPF.Translator
{
    /// <summary>
    /// Logique d'interaction pour Translator.xaml
    /// </summary>
    public partial class Translator : Window
    {
        public Translator()
        {
            InitializeComponent();
        }

        public Translator(Language language)
            : this()
        {
            Model = new TranslatorMainModel(LocalizationProvider.Instance.DefaultLanguage.SourceFiles.First(), language.SourceFiles.First(), language.Culture);
            DataContext = Model;

            // The save prompt is hooked only here; the parameterless constructor leaves Model null
            // and attaches no handler.
            Closing += Translator_Closing;
        }

        private void Translator_Closing(object sender, CancelEventArgs e)
        {
            Model.Unsuscribe();
 
            if (Model.Changed && MessageBox.Show(this, "Do you want to save translations ?", "Save", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Save();
            }
        }

        public TranslatorMainModel Model { get; }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        private void Save()
        {
            Model.TargetLanguage.Save();
        }

        private void assistant_Click(object sender, RoutedEventArgs e)
        {
            var visualizer = new TranslatorAssistant(Model);
            visualizer.Owner = GetWindow(this);
            Hide();
            // ShowDialog blocks until the assistant closes, so Show runs only after that.
            visualizer.ShowDialog();
            Show();
        }

    }
}
