/*
 * Shows release notes for recent versions as styled HTML inside a WebView2 control, with actions
 * to open the download page, install and relaunch, or re-check for updates. The constructor builds
 * an HTML fragment from the model's version list and sets the dialog title and latest version. The
 * Loaded handler then initializes the web view and shows that fragment wrapped in a full page with
 * inline CSS. The Unloaded handler stops and disposes the view. The refresh action repeats the
 * whole build-and-show sequence after a new version check.
 */
using Microsoft.Web.WebView2.Core;
using SimHub.Plugins;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using SimHub.Plugins.Web;
using SimHubWPF.Helpers;
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SimHubWPF.Controls
{
    public partial class UpdateLog : SHDialogContentBase
    {
        /// <summary>
        /// Bound from XAML; reassigned on every rebuild so bindings see the refreshed model.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MainModel), typeof(UpdateLog), new PropertyMetadata(null));

        /// <summary>
        /// Holds the first version flagged as more recent, or null when there is none.
        /// </summary>
        public static readonly DependencyProperty LatestVersionProperty = DependencyProperty.Register("LatestVersion", typeof(UpdateVersion), typeof(UpdateLog), new PropertyMetadata(null));

        /// <summary>
        /// HTML fragment built by UpdateVersions and read by UpdateWebView; it is an empty string
        /// when the chosen version list is empty.
        /// </summary>
        private string Html;

        /// <summary>
        /// Points to the dialog while its web view is loaded and is cleared on unload.
        /// </summary>
        public static UpdateLog Current;

        public UpdateLog(MainModel model)
        {
            InitializeComponent();
            ShowOk = true;
            // Web view setup waits for Loaded, and teardown happens on Unloaded.
            this.Loaded += new RoutedEventHandler(this.HtmlView_Loaded);
            this.Unloaded += new RoutedEventHandler(this.HtmlView_Unloaded);

            UpdateVersions(model);
        }

        private void UpdateVersions(MainModel model)
        {
            // Each version becomes a versionblock div with its name, its publish date as
            // dd/MM/yyyy and its body converted by WebPlugin.ToHtml; blocks are joined with blank
            // lines.
            var versions = model.RecentVersions.Where(i => i.IsMoreRecent);
            Html = string.Join("\r\n\r\n", versions.Select(i => "<div class='versionblock'><h3>" + i.name + " - " + i.published_at.ToString("dd/MM/yyyy") + "</h3>\r\n"   +
                                                                "<div class='updatecontent'>" + WebPlugin.ToHtml(i.body) + "</div></div>"));

            // With no update available, the fragment is rebuilt from the first five recent
            // versions, whatever their IsMoreRecent flag.
            if (!model.UpdateAvailable)
            {
                Title = "Recent updates";
                versions = model.RecentVersions.Take(5);
                Html = string.Join("\r\n\r\n", versions.Select(i => "<div class='versionblock'><h3>" + i.name + " - " + i.published_at.ToString("dd/MM/yyyy") + "</h3>\r\n" +
                                                                    "<div class='updatecontent'>" + WebPlugin.ToHtml(i.body) + "</div></div>"));
            }
            else Title = "New update available";

            // Computed in both branches, so it is null whenever no version is flagged as more
            // recent.
            LatestVersion = model.RecentVersions.Where(i => i.IsMoreRecent).FirstOrDefault();

            Model = model;
        }


        public UpdateVersion LatestVersion
        {
            get { return (UpdateVersion)GetValue(LatestVersionProperty); }
            set { SetValue(LatestVersionProperty, value); }
        }

        public MainModel Model
        {
            get { return (MainModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        private void HtmlView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Cleared before disposal; any exception from Stop or Dispose is swallowed so
            // unloading the dialog cannot throw.
            Current = null;
            try
            {
                if (this.Web != null)
                {
                    this.Web.Stop();
                    this.Web.Dispose();
                }
            }
            catch { }
        }

        /// <summary>
        /// Declared async void because it is an event handler; it awaits the web view setup.
        /// </summary>
        private async void HtmlView_Loaded(object sender, RoutedEventArgs e)
        {
            await UpdateWebView();
        }

        private async Task UpdateWebView()
        {
            Current = this;
            // Ensure CoreWebView2 is initialized
            if (Web.CoreWebView2 == null)
            {
                // CoreWebView2 stays null until this initialization finishes, and NavigateToString
                // needs it.
                await Web.EnsureCoreWebView2Async();
            }

            string css = @"
        body {
            font-family: 'Segoe UI', sans-serif;
            color: white;
            background-color: transparent; /* optional */
            margin: 12px;
        }

img {
    max-width: 100%;   /* never exceed container width */
    height: auto;      /* keep aspect ratio */
    display: block;    /* optional: avoids inline baseline gap */
}

        .updatecontent{
            padding: 10px;
            padding-top : 5px;
            padding-bottom : 5px;
            background: #2A2A2A;
            border-radius: 6px;
        }
a {
    color: #4ea3ff;       /* lighter blue that works on dark bg */
    text-decoration: none; /* optional: remove underline */
}

a:hover {
    color: #82c7ff;       /* hover effect */
    text-decoration: underline; /* or keep underline for clarity */
}

a:visited {
    color: #a4a4ff;       /* distinguish visited links */
}
";

            // An empty fragment skips navigation, so the view keeps whatever it showed before.
            if (Html != null && Html.Length > 0)
                Web.NavigateToString(WrapHtml(Html, css));
            // A transparent view background, together with the transparent body in the CSS, lets
            // the dialog background show behind the text.
            Web.DefaultBackgroundColor = System.Drawing.Color.Transparent;
        }

        /// <summary>
        /// Produces a complete page with a UTF-8 meta tag and the CSS inlined in a style element,
        /// so NavigateToString needs no external resources.
        /// </summary>
        private string WrapHtml(string html, string css)
        {
            return $@"
<html>
  <head>
    <meta charset='utf-8'/>
    <style>{css}</style>
  </head>
  <body>{html}</body>
</html>";
        }

        private void downloadPage(object sender, RoutedEventArgs e)
        {
            // Opens the URI from VersionHelper through Process.Start.
            System.Diagnostics.Process.Start(VersionHelper.Instance.GetNewVersionURI().ToString());
        }

        private void InstallNow(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both flags are set before the exit request; any failure is swallowed, so the
                // button then does nothing.
                Model.UpdateModel.UpdateModel.InstallNow = true;
                Model.UpdateModel.UpdateModel.Relaunch = true;
                PluginManager.Instance.RequestApplicationExit(false);
            }
            catch { }
        }

        private async void RefreshUpdates(object sender, RoutedEventArgs e)
        {
            // The order matters: the check updates the model first, then the HTML is rebuilt from
            // its new version list, then the view reloads it.
            await VersionHelper.Instance.CheckNewVersion(Model, true);
            UpdateVersions(Model);
            await UpdateWebView();
        }
    }
}
