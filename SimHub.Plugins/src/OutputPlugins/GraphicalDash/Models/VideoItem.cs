/*
 * A dashboard element that plays a video file from the owner editor's videos folder, with a WebM
 * source and an MP4 fallback. Each file name becomes a relative server path with an escaped full
 * file path in its query. The WebM path is also turned into a loopback URL on the plugin's web
 * port. A path is null until its file name is set and Owner.Editor.VideosFolder is available.
 * Setters notify the derived paths as well as the property itself.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models {
    [DesignerIcon("/SimHub.Plugins;component/Resources/comp_video.png")]
    public class VideoItem : DrawableItem {

        private string webMVideo;
        private string mP4;
        /// <summary>
        /// Starts false and is exposed as LoopVideo.
        /// </summary>
        private bool loopVideo = false;

        [JsonIgnore]
        [Browsable(false)]
        public override bool ShowRefreshWarn {
            get {
                return false;
            }
        }

        [Category("Video")]
        [Editor(typeof(SimHub.Plugins.OutputPlugins.EditorControls.VideoEditor), typeof(SimHub.Plugins.OutputPlugins.EditorControls.VideoEditor))]
        public string WebMVideo {
            get => webMVideo;
            set {
                // Ordinal comparison, so a change in letter case counts as a change; assigning the
                // same value raises nothing.
                if (string.Equals(webMVideo, value, StringComparison.Ordinal)) return;
                webMVideo = value;
                // VideoPath and VideoUrl are both computed from WebMVideo, so they are notified
                // together with it.
                OnPropertyChanged(nameof(VideoPath));
                OnPropertyChanged(nameof(VideoUrl));
                OnPropertyChanged(nameof(WebMVideo));
            }
        }

        [Category("Video")]
        [Editor(typeof(SimHub.Plugins.OutputPlugins.EditorControls.MP4VideoEditor), typeof(SimHub.Plugins.OutputPlugins.EditorControls.MP4VideoEditor))]
        public string MP4VideoFallback {
            get => mP4;
            set {
                if (string.Equals(mP4, value, StringComparison.Ordinal)) return;
                mP4 = value;
                // Only MP4VideoPath depends on this file; there is no full URL for the fallback.
                OnPropertyChanged(nameof(MP4VideoPath));
                OnPropertyChanged(nameof(MP4VideoFallback));
            }
        }

        [NoBinding]
        [Category("Video")]
        public bool LoopVideo {
            get => loopVideo;
            set {
                if (loopVideo == value) return;
                loopVideo = value;
                OnPropertyChanged(nameof(LoopVideo));
            }
        }

        [Browsable(false)]
        public override string ComponentTypeName {
            get {
                return "Video";
            }
        }

        [Browsable(false)]
        [NoBinding]
        public string VideoPath {
            // Example: VideosFolder "C:\V" and WebMVideo "a b.webm" combine to "C:\V\a b.webm",
            // which is escaped to "C%3A%5CV%5Ca%20b.webm" and appended after videoPath=. A rooted
            // WebMVideo replaces the folder in Path.Combine.
            get {
                if (!string.IsNullOrWhiteSpace(WebMVideo)) {
                    // A null Owner, Editor or VideosFolder gives null.
                    if (Owner?.Editor?.VideosFolder != null) {
                        return $"/dash/video/dummy.avi?mime=webm&videoPath={Uri.EscapeDataString(Path.Combine(Owner.Editor.VideosFolder, WebMVideo))}";
                    }
                }
                return null;
            }
        }

        [Browsable(false)]
        [NoBinding]
        public string MP4VideoPath {
            get {
                if (!string.IsNullOrWhiteSpace(MP4VideoFallback)) {
                    if (Owner?.Editor?.VideosFolder != null) {
                        return $"/dash/video/dummy.avi?mime=mp4&videoPath={Uri.EscapeDataString(Path.Combine(Owner.Editor.VideosFolder, MP4VideoFallback))}";
                    }
                }
                return null;
            }
        }


        [Browsable(false)]
        [JsonIgnore]
        [WebIgnore]
        public string VideoUrl {
            // Null whenever VideoPath is null; otherwise VideoPath is prefixed with the loopback
            // host and GraphicalDashPlugin.WebPort.
            get {
                if (!string.IsNullOrWhiteSpace(VideoPath)) {
                    return "http://127.0.0.1:" + GraphicalDashPlugin.WebPort + VideoPath;
                }
                return null;
            }
        }

    }
}
