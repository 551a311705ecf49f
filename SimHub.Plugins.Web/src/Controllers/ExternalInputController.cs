/*
 * Lets HTTP clients press and release named inputs and passes this controller's type to the plugin
 * manager as the source of the input.
 */
using Microsoft.AspNetCore.Mvc;

namespace SimHub.Plugins.Web.Controllers
{
    public class ExternalInputController : Controller
    {
        [HttpPost, Route("/api/ExternalInput/Press")]
        public ActionResult Press(string inputName, string ownerId)
        {
            // Only the input name is forwarded, and the reply is "OK" whenever the trigger call
            // returns, whether or not an input of that name exists.
            PluginManager.Instance.TriggerInputPress(inputName, GetType());
            return Json("OK");
        }

        [HttpPost, Route("/api/ExternalInput/Release")]
        public ActionResult Release(string inputName, string ownerId)
        {
            PluginManager.Instance.TriggerInputRelease(inputName, GetType());
            return Json("OK");
        }
    }
}
