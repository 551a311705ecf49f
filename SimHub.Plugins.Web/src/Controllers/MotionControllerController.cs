/*
 * Serves a motion web page and a JSON snapshot of the motion plugin's simulated state, and both
 * routes return 404 when no MotionPlugin is loaded. The page is read from disk on each request
 * with the theme filled in. The state route builds a SimulatedStateDialogModel on the WPF UI
 * thread from the first device's settings.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.IO;
using System.Text;
using Microsoft.AspNetCore.Mvc.ModelBinding;

using System.IO.Compression;
using Microsoft.AspNetCore.ResponseCompression;
using SimHub.Plugins;
using System.Windows;
using ScreenCapture;
using System.Windows.Media;
using TaltaZa.WebAssets;
using System.Drawing.Imaging;
using TaltaZa.Helpers;
using SimHub.Plugins.DataPlugins.ShakeItV3;
using Microsoft.AspNetCore.Http;
using GameReaderCommon;
using TaltaZa.Extensions;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BoxRenderer;
using Color = System.Drawing.Color;
using System.Web;
using System.Windows.Media.TextFormatting;
using System.Drawing.Text;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.Motion;
using SimHub.Plugins.Motion.UI;


namespace SimHub.Plugins.Web.Controllers
{
    public class MotionControllerController : Controller
    {
        /// <summary>
        /// Pages
        /// </summary>

        [Route("/Motion")]
        public IActionResult Index()
        {
            var plugin = PluginManager.Instance?.GetPlugin<MotionPlugin>();
            if (plugin == null)
            {
                return NotFound();
            }

            string filePath = "web\\motion.html";
            // The file is re-read on every request, so changes on disk show up without a restart,
            // and every "#theme#" token is replaced before the text is encoded as UTF-8.
            byte[] fileBytes = Encoding.UTF8.GetBytes(System.IO.File.ReadAllText(filePath).Replace("#theme#", Configuration.CurrentTheme()));
            return File(new MemoryStream(fileBytes), "text/html");
        }



        [Route("/api/Motion/ManualState")]
        public IActionResult ManualState()
        {
            var plugin = PluginManager.Instance?.GetPlugin<MotionPlugin>();
            if (plugin == null)
            {
                return NotFound();
            }
            SimulatedStateDialogModel editorModel = null;
            // Invoke blocks until the lambda finishes on the UI thread, so editorModel is set
            // before Json serializes it.
            Application.Current.Dispatcher.Invoke(() =>
            {
                editorModel = new SimulatedStateDialogModel();
                // Only FirstDevice is read, so any other devices are not included in the response.
                editorModel.LoadSettings(PluginManager.Instance?.GetPlugin<MotionPlugin>().MotionPluginSettings.FirstDevice);
                editorModel.SimulatedMotionState = PluginManager.Instance?.GetPlugin<MotionPlugin>().MotionPluginSettings.FirstDevice.SimulatedMotionState;
            });
            return Json(editorModel);
             
        }

    }
}
