using ICSharpCode.AvalonEdit.CodeCompletion;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// One choice of Avaloncompletion's completion list: the text it inserts.
    /// </summary>
    public class MyCompletionData : ICompletionData
    {
        public MyCompletionData(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
