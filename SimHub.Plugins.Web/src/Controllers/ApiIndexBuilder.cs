using System.Net;
using System.Text;

namespace SimHub.Plugins.Web.Controllers
{
    /// <summary>
    /// Builds the HTML index page of an API: sections, links and indented child links.
    /// </summary>
    public class ApiIndexBuilder
    {
        private readonly StringBuilder html = new StringBuilder();

        /// <summary>
        /// Writes the title as both the page title and the h1 heading. Build closes body and html,
        /// so call Build only once, at the end.
        /// </summary>
        public static ApiIndexBuilder Create(string title)
        {
            var b = new ApiIndexBuilder();
            b.html.Append("<html><head><title>").Append(WebUtility.HtmlEncode(title)).Append("</title></head><body><h1>")
                .Append(WebUtility.HtmlEncode(title)).Append("</h1>");
            return b;
        }

        public ApiIndexBuilder Section(string title)
        {
            html.Append("<h2>").Append(WebUtility.HtmlEncode(title)).Append("</h2>");
            return this;
        }

        public ApiIndexBuilder Link(string text, string url) => Anchor("<div>", text, url, null);

        public ApiIndexBuilder Child(string text, string url, string note = null) => Anchor("<div style=\"margin-left:2em\">", text, url, note);

        private ApiIndexBuilder Anchor(string open, string text, string url, string note)
        {
            // Text, URL and note are all HTML-encoded, so a name containing < or & shows as typed.
            // The URL is also printed after the link.
            html.Append(open).Append("<a href=\"").Append(WebUtility.HtmlEncode(url)).Append("\">").Append(WebUtility.HtmlEncode(text)).Append("</a> ")
                .Append(WebUtility.HtmlEncode(url));
            // A null note leaves out the bracketed part entirely. An empty note gives empty
            // brackets.
            if (note != null)
            {
                html.Append(" (").Append(WebUtility.HtmlEncode(note)).Append(')');
            }
            html.Append("</div>");
            return this;
        }

        public string Build() => html.ToString() + "</body></html>";
    }
}
