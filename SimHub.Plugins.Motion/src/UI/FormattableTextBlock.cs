using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// A text block showing FormattableText, with the web addresses it holds made into links that
    /// open in the browser (the compatibility notes of a controller).
    /// </summary>
    public class FormattableTextBlock : TextBlock
    {
        private static readonly Regex Links = new Regex(@"https?://\S+", RegexOptions.Compiled);

        public static readonly DependencyProperty FormattableTextProperty = DependencyProperty.Register(
            nameof(FormattableText), typeof(string), typeof(FormattableTextBlock),
            new PropertyMetadata(null, (d, e) => ((FormattableTextBlock)d).Format((string)e.NewValue)));

        public string FormattableText
        {
            get => (string)GetValue(FormattableTextProperty);
            set => SetValue(FormattableTextProperty, value);
        }

        private void Format(string text)
        {
            Inlines.Clear();
            // Null or empty text leaves the block with no inlines at all.
            if (string.IsNullOrEmpty(text))
                return;

            int position = 0;
            foreach (Match match in Links.Matches(text))
            {
                // Text between the previous link and this one is kept as a plain run, so nothing
                // of the original text is lost.
                if (match.Index > position)
                    Inlines.Add(new Run(text.Substring(position, match.Index - position)));
                var link = new Hyperlink(new Run(match.Value)) { NavigateUri = new System.Uri(match.Value) };
                link.RequestNavigate += (s, e) => Process.Start(e.Uri.AbsoluteUri);
                Inlines.Add(link);
                // position marks the end of the last link, so whatever follows it is added as one
                // run after the loop.
                position = match.Index + match.Length;
            }
            if (position < text.Length)
                Inlines.Add(new Run(text.Substring(position)));
        }
    }
}
