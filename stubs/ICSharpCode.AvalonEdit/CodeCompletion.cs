// Stand-in for the outside library ICSharpCode.AvalonEdit (TextEditor, Editing.TextArea and CodeCompletion):
// a text box that tells before and after each typed text, and a completion window listing choices whose
// selected one is inserted at the caret.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : ContentControl
    {
        public TextEditor()
        {
            Content = TextArea;
        }

        public TextArea TextArea { get; } = new TextArea();
    }
}

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea : TextBox
    {
        /// <summary>Raised before typed text goes in (handling it keeps the text out).</summary>
        public event TextCompositionEventHandler TextEntering;

        /// <summary>Raised after typed text went in.</summary>
        public event TextCompositionEventHandler TextEntered;

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            TextEntering?.Invoke(this, e);
            base.OnPreviewTextInput(e);
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            TextEntered?.Invoke(this, e);
        }
    }
}

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    public interface ICompletionData
    {
        string Text { get; }
    }

    public class CompletionList : ListBox
    {
        public CompletionList()
        {
            ItemsSource = CompletionData;
            DisplayMemberPath = nameof(ICompletionData.Text);
        }

        public IList<ICompletionData> CompletionData { get; } = new ObservableCollection<ICompletionData>();

        /// <summary>Asks for the selected choice (the first when none) to be inserted.</summary>
        public event EventHandler InsertionRequested;

        public void RequestInsertion(EventArgs e)
        {
            if (SelectedItem == null && CompletionData.Count > 0)
                SelectedItem = CompletionData[0];
            if (SelectedItem != null)
                InsertionRequested?.Invoke(this, e);
        }
    }

    public class CompletionWindow : Window
    {
        private readonly TextArea textArea;

        public CompletionWindow(TextArea textArea)
        {
            this.textArea = textArea;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStyle = WindowStyle.None;
            ShowActivated = false;
            Owner = GetWindow(textArea);
            Content = CompletionList;
            CompletionList.InsertionRequested += (s, e) =>
            {
                textArea.SelectedText = ((ICompletionData)CompletionList.SelectedItem).Text;
                textArea.CaretIndex = textArea.SelectionStart + textArea.SelectionLength;
                textArea.SelectionLength = 0;
                Close();
            };
        }

        public CompletionList CompletionList { get; } = new CompletionList();
    }
}
