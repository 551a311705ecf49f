// Written for the web part: the Markdown to HTML parser of WebPlugin and the help pages; no file
// declared it. Built on Markdig.
using Markdig;

namespace SimHub.Plugins.Web.Markdown
{
    public class MarkdownParserMarkdig
    {
        private readonly MarkdownPipeline pipeline;

        /// <param name="usePragmaLines">Marks each block with its source line (id="pragma-line-N").</param>
        public MarkdownParserMarkdig(bool usePragmaLines)
        {
            var builder = new MarkdownPipelineBuilder().UseAdvancedExtensions();
            if (usePragmaLines)
            {
                builder = builder.UsePragmaLines();
            }
            pipeline = builder.Build();
        }

        public string Parse(string markdown)
        {
            return Markdig.Markdown.ToHtml(markdown ?? string.Empty, pipeline);
        }
    }
}
