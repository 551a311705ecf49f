/*
 * Pairs one line of text with a template entry.
 */
namespace TemplateFiller
{
    public class FileLine
    {
        public string Line { get; set; }
        public TemplateEntry entry { get; set; }
    }
}
