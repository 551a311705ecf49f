/*
 * A dashboard element showing captured screen video. VideoUrl joins the plugin's web port with a
 * fixed path on the loopback host. GetWebData hands out a new capture authorization at most once
 * every half second and returns null in between.
 */
using Newtonsoft.Json;
using SimHub.Plugins.ScreenCapture;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models {
    [DesignerIcon("/SimHub.Plugins;component/Resources/comp_video.png")]
    public class ScreenCaptureItem : DrawableItem, IWeb {
        private DateTime lastAuth;

        [JsonIgnore]
        [Browsable(false)]
        public override bool ShowRefreshWarn {
            get {
                return false;
            }
        }

        [Browsable(false)]
        public override string ComponentTypeName {
            get {
                return "Screen capture";
            }
        }

        [Browsable(false)]
        [NoBinding]
        public string VideoPath {
            get {
                return "/MonitorCapture";
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        [WebIgnore]
        public string VideoUrl {
            get {
                if (!string.IsNullOrWhiteSpace(VideoPath)) {
                    return "http://127.0.0.1:" + GraphicalDashPlugin.WebPort + VideoPath;
                }
                return null;
            }
        }

        public object GetWebData(object previous, bool visible) {
            // lastAuth starts at DateTime.MinValue, so the first call always authorizes. After
            // that, calls 0.2 s and 0.4 s later get null, and a call 0.6 s later gets a new
            // authorization and resets the timer.
            if ((DateTime.UtcNow - lastAuth).TotalSeconds > .5) {
                lastAuth = DateTime.UtcNow;
                return ScreenCaptureSettings.GetInstance().CreateAuthorization();
            }
            return null;
        }

        [JsonIgnore]
        public override FrameworkElement ExtraEditControl {
            get {
                return new TextBlock {
                    TextWrapping = System.Windows.TextWrapping.Wrap,
                    Text = "Capture area must be configured in Dashstudio settings",
                    Margin = new Thickness(6)
                };
            }
        }

        public void IncomingData(string data) {
        }
    }
}
