/*
 * Serves the web dashboard front end of the graphical dash plugin. It lists dashboards as JSON,
 * returns the HTML shell with versioned asset URLs, streams server-rendered dashboard frames as
 * MJPEG, and serves previews, template JSON, images, GIFs and videos from several folders. MVC
 * runs OnActionExecuting before each action, so no action runs while GraphicalDashPlugin.Instance
 * is null. File-serving actions check the resolved path with IsInsideFolder before opening
 * anything. Page-level actions refresh a ClientId cookie through UpdateClientIdCookie and Set.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Newtonsoft.Json;
using SimHub.Plugins.Devices;
using SimHub.Plugins.OutputPlugins.Dash.WPFUI;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.DeviceDashWeb.ApiControllers;
using SimHub.Plugins.OutputPlugins.GraphicalDash.DeviceDashWeb;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI.WebControls;
using System.Windows;
using System.IO.Compression;
using SimHub.Plugins.OutputPlugins.GraphicalDash.DashTemplatesWizard.Controls;
using SimHub.Plugins.Styles;
using TaltaZa;
using TaltaZa.Extensions;
using DObject = System.Collections.Generic.IDictionary<string, object>;

namespace SimHub.Plugins.Web.Controllers
{
    public class DashTemplatesController : Controller
    {
        #region ListDashboards
        /// <summary>
        /// Set once when the type initializes, so dashboard URLs keep the same v= value for the
        /// whole process run and change only after a restart.
        /// </summary>
        static long CacheBuster = DateTime.UtcNow.Ticks;
        /// <summary>
        /// Random integer from 0 to 9998, fixed for the process lifetime; Index joins it with each
        /// asset file's write time to build version strings.
        /// </summary>
        static double cachebuster = new Random().Next(9999);

        /// <summary>
        /// Shape of each entry in the GetDashboards JSON; the URLs are built on the server so the
        /// client can use them directly.
        /// </summary>
        private class DashboardItem
        {
            public DashboardMetadataBase Metadata;
            public string Name { get; set; }
            public string Id { get; set; }
            public string PreviewPictureUrl { get; internal set; }
            public string DashboardUrlNoControls { get; internal set; }
            public string DashboardUrl { get; internal set; }
        }

        /// <summary>
        /// The dashboard code is escaped into the URL fragment, for example code "My Dash" gives
        /// "/Dash?v=&lt;ticks&gt;#My%20Dash" and the no-controls variant
        /// "...#My%20Dash|nocontrols"; flags after the code are separated by '|'.
        /// </summary>
        [HttpGet, Route("/api/Dashboards/GetDashboards")]
        public ActionResult GetDashboards()
        {
            List<DashboardItem> items = new List<DashboardItem>();
            var plugin = PluginManager.GetInstance().GetPlugin<GraphicalDashPlugin>();
            foreach (var item in GraphicalDashPlugin.GetSettings().Items)
            {
                if (item != null)
                {
                    // Overlay dashboards are left out of this list; Overlay builds their URLs
                    // separately.
                    if (item.Metadata.IsOverlay)
                    {
                        continue;
                    }
                    items.Add(new DashboardItem
                    {
                        Metadata = item.Metadata.JsonCloneSimple(),
                        Name = item.Name,
                        Id = item.Code,
                        PreviewPictureUrl = "/DashTemplates/Preview?filename=" + Uri.EscapeDataString(item.Code),
                        DashboardUrl = $"/Dash?v={CacheBuster}#{Uri.EscapeDataString(item.Code)}",
                        DashboardUrlNoControls = $"/Dash?v={CacheBuster}#{Uri.EscapeDataString(item.Code)}|nocontrols",
                    });
                }
            }
            return Json(items);
        }

        #endregion

        /// <summary>
        /// Setting context.Result short-circuits the pipeline, so the requested action never runs
        /// and the client receives 404 while the plugin instance is absent.
        /// </summary>
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            if (GraphicalDashPlugin.Instance == null)
            {
                context.Result = NotFound();
                return;
            }
            base.OnActionExecuting(context);
        }

        /// <summary>
        /// expireTime counts years; null sets an expiry 10 ms from now, so the browser treats the
        /// cookie as already expired almost immediately.
        /// </summary>
        public void Set(string key, string value, int? expireTime)
        {
            var option = new CookieOptions();
            if (expireTime.HasValue)
            {
                option.Expires = DateTime.Now.AddYears(expireTime.Value);
            }
            else
            {
                option.Expires = DateTime.Now.AddMilliseconds(10);
            }
            Response.Cookies.Append(key, value, option);
        }

        #region Remote rendering
        [Route("/RemoteRenderPicture")]
        public async Task<IActionResult> RemoteRenderPicture(int width, int height, string dash)
        {
            // The browser and the target bitmap are both 800x480, which keeps the raw byte copy in
            // CopyContent the same size on both sides.
            var wb = COfflineWebBrowserFactory.CreateInstance(30);
            wb.Size = new System.Drawing.Size(800, 480);
            var bitmap = new Bitmap(800, 480);
            // Polls every 10 ms so the page load starts only after the browser reports that it is
            // initialized.
            while (!wb.IsBrowserInitialized)
            {
                await Task.Delay(10);
            }
            // The dash value is put into the fragment as given, so callers pass an already escaped
            // name; the fallback name is written in that escaped form.
            wb.Load("http://127.0.0.1:8888/Dash?v=1672932568#" + (dash ?? "Honda%20Type%20R") + "|nocontrols");
            // Waits for the first rendered frame so that CopyContent always has a source buffer.
            while (wb.Bitmap == null)
            {
                await Task.Delay(10);
            }
            var timeStart = DateTime.Now;

            // The stream takes a frame producer, a cleanup callback and a JPEG quality getter; the
            // quality is re-read from settings, defaulting to 80.
            return new MjpegStreamContent(async (cancellationToken) =>
            {
                // Frames are throttled to the configured FPS, which is re-read on every frame so
                // changes apply live; at the default 30 the gap is 1000/30 ≈ 33.3 ms. The 1 ms
                // delays use the stream's cancellation token, so a disconnect ends the wait.
                while ((DateTime.Now - timeStart).TotalMilliseconds < (1000.0 / (GraphicalDashPlugin.GetSettings()?.Settings?.RemoteRenderingFPSLimit ?? 30)))
                {
                    await Task.Delay(1, cancellationToken);
                }

                // The timestamp is reset after the wait, so each interval is measured from the
                // start of the previous frame.
                timeStart = DateTime.Now;

                // The same bitmap is reused for every frame; CopyContent unlocks it, which pairs
                // every LockBits here with one UnlockBits.
                var lb = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                    System.Drawing.Imaging.ImageLockMode.ReadWrite,
                    System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

                CopyContent(wb.Size.Width, wb.Size.Height, wb, bitmap, lb);
                return bitmap;
            }, () =>
            {
                // Runs when the stream ends and releases the browser and bitmap that were created
                // for this one request.
                wb.Dispose();
                bitmap.Dispose();
            }, () => GraphicalDashPlugin.GetSettings()?.Settings?.RemoteRenderingJPEGQuality ?? 80);
        }

        /// <summary>
        /// Pins the browser's byte buffer and copies width*height*4 bytes into the locked bitmap,
        /// at four bytes per pixel to match Format32bppPArgb; 800x480 gives 1,536,000 bytes. Rows
        /// are copied as one block, which relies on both buffers having a stride of width*4.
        /// </summary>
        private unsafe static void CopyContent(int width, int height, IOfflineWebBrowser wb, Bitmap bitmap, System.Drawing.Imaging.BitmapData lb)
        {
            try
            {
                fixed (byte* bptr = wb.Bitmap)
                {

                    Native.memcpy(lb.Scan0, (IntPtr)bptr, (UIntPtr)(width * height * 4));
                }
            }
            finally
            {
                // Unlocks even when the copy throws; GDI+ refuses to lock an already locked
                // bitmap, so the next frame would fail otherwise.
                bitmap.UnlockBits(lb);
            }
        }

        [Route("/RemoteRender/")]
        public IActionResult RemoteRender()
        {
            // The relative path resolves against the process working directory, and the file is
            // read again on every request.
            var contents = System.IO.File.ReadAllText(@"web\rr.html");
            return File(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(contents)), "text/html");
        }
        #endregion

        #region Dash Video/Gif
        /// <summary>
        /// The route's file name is fixed; the real file comes from the videoPath query value,
        /// which must resolve inside DashTemplates and exist. mime defaults to "avi", and mime=mp4
        /// yields "video/mp4".
        /// </summary>
        [Route("/Dash/Video/dummy.avi")]
        public IActionResult Video(string videoPath, string mime)
        {
            if (!IsInsideFolder("DashTemplates", videoPath) || !System.IO.File.Exists(videoPath))
            {
                return NotFound();
            }
            var file = new FileInfo(videoPath);
            return new PhysicalFileResult(file.FullName, "video/" + (mime ?? "avi"));
        }

        [Route("/dash/gif/dummy.gif")]
        public IActionResult Gif(string gifPath)
        {

            // Uses the same containment and existence check as Video, so only GIFs under
            // DashTemplates are served.
            if (!IsInsideFolder("DashTemplates", gifPath) || !System.IO.File.Exists(gifPath))
            {
                return NotFound();
            }

            var gifData = new PhysicalFileResult(new FileInfo(gifPath).FullName, "image/gif");
            return gifData;
        }
        #endregion

        [Route("/Dash/")]
        public IActionResult Index()
        {
            // These three headers make browsers and proxies fetch the shell page again each time,
            // while its assets stay cacheable through their versioned URLs.
            Response.Headers.Add("Cache-Control", "no-cache, no-store, must-revalidate"); // HTTP 1.1.
            Response.Headers.Add("Pragma", "no-cache"); // HTTP 1.0.
            Response.Headers.Add("Expires", "0"); // Proxies.

            UpdateClientIdCookie();
            var contents = System.IO.File.ReadAllText(@"web\cc.html");

            // Each Replace matches the exact attribute text in cc.html and appends
            // ?v=<cachebuster>_<yyyyMMdd_HHmmss write time>, so a changed file gets a new URL; a
            // reference written any other way stays unchanged.
            contents = contents.Replace("href=\"/FontFaces.css\"", "href=\"/FontFaces.css?v=" + cachebuster + "_" + new FileInfo("Web\\FontFaces.css").LastWriteTime.ToString("yyyyMMdd_HHmmss") + "\"");
            contents = contents.Replace("href=\"/cc.css\"", "href=\"/cc.css?v=" + cachebuster + "_" + new FileInfo("Web\\cc.css").LastWriteTime.ToString("yyyyMMdd_HHmmss") + "\"");
            contents = contents.Replace("src=\"/cc.js\"", "src=\"/cc.js?v=" + cachebuster + "_" + new FileInfo("Web\\cc.js").LastWriteTime.ToString("yyyyMMdd_HHmmss") + "\"");
            contents = contents.Replace("src=\"/hashhelper.js\"", "src=\"/hashhelper.js?v=" + cachebuster + "_" + new FileInfo("Web\\cc.js").LastWriteTime.ToString("yyyyMMdd_HHmmss") + "\"");
            contents = contents.Replace("src=\"/registration.js\"", "src=\"/registration.js?v=" + cachebuster + "_" + new FileInfo("Web\\registration.js").LastWriteTime.ToString("yyyyMMdd_HHmmss") + "\"");
            contents = contents.Replace("src=\"/controls.js\"", "src=\"/controls.js?v=" + cachebuster + "_" + new FileInfo("Web\\controls.js").LastWriteTime.ToString("yyyyMMdd_HHmmss") + "\"");
            contents = contents.Replace("src=\"/images.js\"", "src=\"/images.js?v=" + cachebuster + "_" + new FileInfo("Web\\images.js").LastWriteTime.ToString("yyyyMMdd_HHmmss") + "\"");
            contents = contents.Replace("src=\"/async.js\"", "src=\"/async.js?v=" + cachebuster + "_" + new FileInfo("Web\\images.js").LastWriteTime.ToString("yyyyMMdd_HHmmss") + "\"");
            contents = contents.Replace("src=\"/extensions.js\"", "src=\"/extensions.js?v=" + cachebuster + "_" + new FileInfo("Web\\extensions.js").LastWriteTime.ToString("yyyyMMdd_HHmmss") + "\"");
            contents = contents.Replace("src=\"/converters.js\"", "src=\"/converters.js?v=" + cachebuster + "_" + new FileInfo("Web\\converters.css").LastWriteTime.ToString("yyyyMMdd_HHmmss") + "\"");

            contents = contents.Replace("src=\"/jquery.touchwipe.1.1.1.js\"", "src=\"/jquery.touchwipe.1.1.1.js?v=" + cachebuster + "_" + new FileInfo("Web\\converters.css").LastWriteTime.ToString("yyyyMMdd_HHmmss") + "\"");
            contents = contents.Replace("src=\"/Scripts/jquery-3.1.1.min.js\"", "src=\"/Scripts/jquery-3.1.1.min.js?v=" + cachebuster + "_" + new FileInfo("Web\\converters.css").LastWriteTime.ToString("yyyyMMdd_HHmmss") + "\"");
            contents = contents.Replace("src=\"/NoSleep.js\"", "src=\"/NoSleep.js?v=" + cachebuster + "_" + new FileInfo("Web\\converters.css").LastWriteTime.ToString("yyyyMMdd_HHmmss") + "\"");
            contents = contents.Replace("src=\"/mapwrapper.js\"", "src=\"/mapwrapper.js?v=" + cachebuster + "_" + new FileInfo("Web\\converters.css").LastWriteTime.ToString("yyyyMMdd_HHmmss") + "\"");
            
            
            return File(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(contents)), "text/html");
        }

        /// <summary>
        /// The redirect puts dashName into the fragment as given and adds the overlay, nocontrols
        /// and nomessages flags; the random v gives each redirect a different URL.
        /// </summary>
        [Route("/Overlay/{dashName}")]
        public IActionResult Overlay(string dashName)
        {
            UpdateClientIdCookie();
            var random = new Random();
            return Redirect($"/Dash?v={random.Next(10000)}#{dashName}|overlay|nocontrols|nomessages");
        }

        /// <summary>
        /// Keeps the existing id or creates a new GUID, and rewrites the cookie with an expiry one
        /// year from now on every visit, so the lifetime slides forward while the client keeps
        /// coming back.
        /// </summary>
        private void UpdateClientIdCookie()
        {
            if (Request.Cookies["ClientId"] == null)
            {
                Set("ClientId", Guid.NewGuid().ToString(), 1);
            }
            else
            {
                Set("ClientId", Request.Cookies["ClientId"], 1);
            }
        }
        
        public string List()
        {
            UpdateClientIdCookie();
            // Wrapping the value in an anonymous object makes the serialized result a single
            // object whose only property is ShownItemsNoFilter.
            return new { GraphicalDashPlugin.GetSettings().ShownItemsNoFilter }.ToJson();
        }


        public async Task<string> AddRemoteRender()
        {
            var random = new Random();
            UpdateClientIdCookie();

            // Runs on the WPF UI thread to restore and activate the main window. Setting Topmost
            // to true and then back to its old value raises the window above others without
            // leaving it pinned there.
            Application.Current.Dispatcher.Invoke(() =>
            {
                (Application.Current.MainWindow as IMainWindow).Restore();
                Application.Current.MainWindow.Activate();
                var oldState = Application.Current.MainWindow.Topmost;
                Application.Current.MainWindow.Topmost = true;
                Application.Current.MainWindow.Topmost = oldState;
            });
            // Opens the add-device dialog on the dispatcher with a fixed device type id; the
            // current device list is then returned as JSON.
            await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                await PluginManager.Instance.GetPlugin<DevicesPlugin>().ShowAddDevice(null, "13409C5B-5B24-4E12-8D87-CA044BFED300", false, true);
            });

            return ListRemoteRender();
        }

        /// <summary>
        /// Returns null when DevicesPlugin is not loaded; otherwise one JSON entry per
        /// WebDashDevice, whose Url carries the root InstanceId as targetDeviceId.
        /// </summary>
        public string ListRemoteRender()
        {
            var random = new Random();
            UpdateClientIdCookie();
            var plugin = PluginManager.Instance.GetPlugin<DevicesPlugin>();
            if (plugin == null)
            {
                return null;
            }
            var dashList = plugin.GetDevices<WebDashDevice>();
            return dashList.Select(i => new
            {
                Name = i.MainDisplayName,
                Id = i.SubId,
                InstanceId = i.RootInstance.InstanceId,
                Url = $"/remotecontrolleddash.html?v={random.Next(10000)}&targetDeviceId=" + i.RootInstance.InstanceId.ToString(),
            }).ToJson();
        }

        /// <summary>
        /// Duration is int.MaxValue seconds, so clients may keep the image indefinitely. The name
        /// is combined under temp and checked by IsInsideFolder before it is opened.
        /// </summary>
        [ResponseCache(Location = ResponseCacheLocation.Client, Duration=int.MaxValue)]
        [Route("/dashimage/{filename}")]
        public IActionResult DashImage(string filename)
        {
            var fname = Path.Combine("temp",filename);
            if (!IsInsideFolder("temp", fname) || !System.IO.File.Exists(fname))
            {
                return NotFound();
            }

            var imagefile = System.IO.File.OpenRead(fname);

            // The FileStreamResult disposes the opened stream after the response is written.
            return File(imagefile, "image/png");
        }

        [ResponseCache(Location = ResponseCacheLocation.Client, Duration = int.MaxValue)]
        [Route("/dashressource")]
        public IActionResult DashRessource(string sourceDash, string ressourceName)
        {
            // Both query values are Base64-encoded UTF-8 strings; "YQ==" decodes to "a", and
            // malformed Base64 throws FormatException before any lookup.
            var image = DashboardImage.GetImageFromRessources(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(sourceDash)), System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(ressourceName)));
            if (image != null)
            {
                var stream = new MemoryStream(image);

                return File(stream, "image/png");
            }
            return null;
        }


        [Route("/maptemp/{filename}")]
        public IActionResult Map(string filename)
        {
            // ".png" is appended, so /maptemp/track1 reads temp\track1.png.
            var fname = Path.Combine("temp", filename+".png");
            if (!IsInsideFolder("temp", fname) || !System.IO.File.Exists(fname))
            {
                return NotFound();
            }
            return File(System.IO.File.OpenRead(fname), "image/png");
        }

        [Route("/imagelibrary")]
        public IActionResult ImageFromLibrary(string Picture)
        {
            // Picture is relative to ImageLibrary; the same concatenated path is checked, tested
            // for existence, and then opened.
            if (!IsInsideFolder("ImageLibrary", "ImageLibrary\\" + Picture) || !System.IO.File.Exists("ImageLibrary\\" + Picture))
            {
                return NotFound();
            }

            return File(System.IO.File.OpenRead("ImageLibrary\\" + Picture), "image/png");
        }

        [Route("/imagetemp/{filename}")]
        public IActionResult Image(string filename)
        {
            var fname = Path.Combine("temp", filename);
            if (!IsInsideFolder("temp", fname) || !System.IO.File.Exists(fname))
            {
                return NotFound();
            }

            // Schedules deletion one second later, so each temp image is meant to be fetched once.
            // If the file is still open for sending, the delete can fail; the exception is ignored
            // and the file stays.
            Task.Delay(1000).ContinueWith(i =>
            {
                try
                {
                    if (System.IO.File.Exists(fname))
                    {
                        System.IO.File.Delete(fname);
                    }
                }
                catch (Exception)
                {
                    // no op
                }
            });

            return File(System.IO.File.OpenRead(fname), "image/png");
        }

        public IActionResult Preview(string filename)
        {
            // Decodes once more on top of model binding, so a name that arrives encoded twice
            // still resolves to DashTemplates\<name>\<name>.djson.png.
            filename = HttpUtility.UrlDecode(filename);
            var imagePath = System.IO.Path.Combine("DashTemplates", filename, filename+".djson.png");
            if (!IsInsideFolder("DashTemplates", imagePath) || !System.IO.File.Exists(imagePath))
            {
                return NotFound();
            }

            var fileInfo = new FileInfo(imagePath);

            // The cache key hashes the full path, the write time and the size 300, so editing the
            // preview produces a new thumbnail name and older files stay behind. WriteAllBytes
            // needs the Thumbnails folder to exist.
            var outputFile = "Thumbnails\\" + (fileInfo.FullName + fileInfo.LastWriteTime.ToString() + 300.ToString()).GetMd5Hash()+".png";
            if (System.IO.File.Exists(outputFile))
            {
                return File(System.IO.File.ReadAllBytes(outputFile), "image/png");
            }
            var  preview = imagePath.GetThumbnail(300);

            System.IO.File.WriteAllBytes(outputFile, preview.ToByteArray());

            return File(preview.ToByteArray(), "image/png");
        }


        /// <summary>
        /// Returns the cached template JSON when available; otherwise builds it on the WPF
        /// dispatcher. The outer await waits for the dispatcher operation and the inner await for
        /// the Task&lt;string&gt; the lambda returns.
        /// </summary>
        public async Task<IActionResult> Definition(string dash, string widget)
        {
            UpdateClientIdCookie();
            string json = null;

            var path = System.IO.Path.Combine("DashTemplates", dash, widget);
            if (!IsInsideFolder("DashTemplates", path) || !System.IO.File.Exists(path))
            {
                return NotFound();
            }

            json = WebPlugin.GetCachedTemplateJson(path);
            if (json != null)
            {
                return Content(json, "application/json");
            }

            json = await await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                return WebPlugin.GetTemplateJson(path);
            });

            return Content(json, "application/json");
        }

        /// <summary>
        /// Resolves both paths to full form and checks the prefix case-insensitively. With base
        /// "temp" at C:\App\temp\, "temp\..\x.txt" resolves to C:\App\x.txt and is rejected. The
        /// trailing separator keeps "temp2" from matching, and GetFullPath failures such as invalid
        /// characters return false.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            try
            {
                var root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
