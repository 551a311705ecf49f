/*
 * Substring filter that lowercases the text, and a blank filter matches everything.
 */
namespace TemplateFiller.Utilities
{
    public static class FilterHelper
    {
        public static bool IsMatch(string text, string filter)
        {
            if (string.IsNullOrWhiteSpace(filter)) return true;

            return (text ?? "").ToLower().Contains(filter);

        }
    }
}
