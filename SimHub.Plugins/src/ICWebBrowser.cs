using System;
using System.Threading.Tasks;
using System.Windows.Media;

namespace SimHub.Plugins
{
    /// <summary>
    /// A web browser control shown in a window (web dashboards, web page views). The program supplies it
    /// through CWebBrowserFactory; the instance is also a FrameworkElement that the caller places in its layout.
    /// </summary>
    public interface ICWebBrowser : IDisposable
    {
        bool SnapsToDevicePixels { get; set; }

        bool UseLayoutRounding { get; set; }

        Brush Background { get; set; }

        /// <summary>Raised when a page finished loading.</summary>
        event EventHandler LoadEnd;

        void Load(string url);

        void Reload();

        void ExecuteJavaScriptAsync(string script);

        /// <summary>The page's client id cookie.</summary>
        Task<string> ReadCookie();

        void ShowDevTools();
    }
}
