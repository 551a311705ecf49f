/*
 * Adds a completion popup to an AvalonEdit editor that opens when a dot is typed. The constructor
 * hooks two text-area events. After text is entered, a window is built; on a dot it is filled with
 * three fixed entries and shown. Before more text is entered, a key that is neither a letter nor a
 * digit commits the selected entry while a window is held.
 */
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using ICSharpCode.AvalonEdit.CodeCompletion;
using System.Windows.Input;
using ICSharpCode.AvalonEdit;
using System.Windows.Media;
using MahApps.Metro;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    //https://stackoverflow.com/questions/7136924/intellisense-for-avalonedits-texteditor
    public class Avaloncompletion
    {
        /// <summary>
        /// Holds the last window built. It is set back to null only by the Closed handler, which is
        /// attached only when a dot opened the window.
        /// </summary>
        private CompletionWindow completionWindow;
        private TextEditor editor;

        public Avaloncompletion(TextEditor editor)
        {
            this.editor = editor;
            editor.TextArea.TextEntering += textEditor_TextArea_TextEntering;
            editor.TextArea.TextEntered += textEditor_TextArea_TextEntered;
        }

        private void textEditor_TextArea_TextEntered(object sender, TextCompositionEventArgs e)
        {
            // A fresh window is created and styled after every entered text, but only the dot
            // branch fills and shows it.
            completionWindow = new CompletionWindow(editor.TextArea);
            completionWindow.Foreground = new SolidColorBrush(Colors.Black);
            ThemeManager.ChangeAppTheme(completionWindow, "BaseLight");
            if (e.Text == ".")
            {
                // open code completion after the user has pressed dot:
                IList<ICompletionData> data = completionWindow.CompletionList.CompletionData;
           
                    data.Add(new MyCompletionData("Item1"));
                    data.Add(new MyCompletionData("Item2"));
                    data.Add(new MyCompletionData("Item3"));
                
                
              
                completionWindow.Show();
                // Clearing the field on close stops the entering handler from committing into a
                // window that is gone.
                completionWindow.Closed += delegate
                {
                    completionWindow = null;
                };
            }
        }

        void textEditor_TextArea_TextEntering(object sender, TextCompositionEventArgs e)
        {
            if (e.Text.Length > 0 && completionWindow != null)
            {
                // Letters and digits keep filtering the list. Typing a space or '(' instead
                // inserts the highlighted entry before that character reaches the text.
                if (!char.IsLetterOrDigit(e.Text[0]))
                {
                    // Whenever a non-letter is typed while the completion window is open,
                    // insert the currently selected element.
                    completionWindow.CompletionList.RequestInsertion(e);
                }
            }
        }
    }
}
