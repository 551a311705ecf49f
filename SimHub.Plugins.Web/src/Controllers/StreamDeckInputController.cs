/*
 * Offers the same press and release endpoints as the external input controller, but reports the
 * nested StreamDeck marker type, so the plugin manager sees these inputs as coming from a separate
 * source.
 */
using Microsoft.AspNetCore.Mvc;

namespace SimHub.Plugins.Web.Controllers
{
    public class StreamDeckInputController : Controller
    {
        [HttpPost, Route("/api/StreamDeckInput/Press")]
        public ActionResult Press(string inputName, string ownerId)
        {
            // Only the input name is forwarded, and "OK" is returned whenever the trigger call
            // returns.
            PluginManager.Instance.TriggerInputPress(inputName, typeof(StreamDeck));
            return Json("OK");
        }

        [HttpPost, Route("/api/StreamDeckInput/Release")]
        public ActionResult Release(string inputName, string ownerId)
        {
            PluginManager.Instance.TriggerInputRelease(inputName, typeof(StreamDeck));
            return Json("OK");
        }

        /// <summary>
        /// Empty type whose only role in this controller is to identify the input source.
        /// </summary>
        internal class StreamDeck { }
    }
}
