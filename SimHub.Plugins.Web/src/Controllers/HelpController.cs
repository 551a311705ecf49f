/*
 * Serves Markdown files from the Help folder as HTML pages: the requested name is resolved under
 * Help, checked to stay inside that folder and to exist, and then its parsed Markdown replaces the
 * {{Content}} placeholder in a shared template.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace SimHub.Plugins.Web.Controllers
{
    public class HelpController : Controller
    {
        [Route("/Help/")]
        public IActionResult Index(string filename)
        {
            var path = System.IO.Path.Combine("Help", filename);
            if (!IsInsideFolder("Help", path) || !System.IO.File.Exists(path))
            {
                return NotFound();
            }

            var contents = System.IO.File.ReadAllText(@"help\_help_template.htm");

            contents = contents.Replace("{{Content}}", WebPlugin.MarkdownParser.Value.Parse(System.IO.File.ReadAllText(path)));

            return Content(contents, "text/html");
        }

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            try
            {
                // The trailing separator stops a sibling folder such as HelpOld from passing as
                // inside Help by prefix alone.
                var root = System.IO.Path.GetFullPath(baseFolder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                return System.IO.Path.GetFullPath(path).StartsWith(root, System.StringComparison.OrdinalIgnoreCase);
            }
            catch (System.Exception)
            {
                // Paths that GetFullPath cannot resolve count as outside, so the request gets a
                // 404.
                return false;
            }
        }
    }
}
