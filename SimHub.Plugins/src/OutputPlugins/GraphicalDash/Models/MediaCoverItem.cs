/*
 * Exposes the current media cover art as a dash component, both as an image for the desktop
 * renderer and as a URL for web clients. Each data update pulls the cover from the system info
 * plugin into ImageData. GetWebData then compares that image with the last one it served to decide
 * whether to publish a new temp file.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins;
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    [DesignerIcon(@"/SimHub.Plugins;component/Resources/comp_media.png")]
    public class MediaCoverItem : DrawableItem, IWeb
    {

        /// <summary>
        /// Last ImageData value sent to web clients, compared by reference in GetWebData to detect
        /// a change.
        /// </summary>
        ImageSource oldWebImage;

        ImageSource imageData;

        [Browsable(false)]
        [JsonIgnore]
        [WebIgnore]
        public ImageSource ImageData
        {
            // Falls back to the plugin's current cover when no image has been stored, so the
            // getter can yield a cover even before the first update.
            get => imageData ?? PluginManager.Instance.GetPlugin<SystemInfosProvider>()?.Settings?.CurrentMediaCover;
            set
            {
                if (Equals(imageData, value))
                    return;
                imageData = value;
                OnPropertyChanged(nameof(ImageData));
            }
        }
        public override void UpdateData(GameReaderCommon.GameData data, Action<IBindable> postAction)
        {
            base.UpdateData(data, postAction);
            ImageData = PluginManager.Instance.GetPlugin<SystemInfosProvider>()?.Settings?.CurrentMediaCover;
        }

        public object GetWebData(object previous, bool visible)
        {
            if(oldWebImage != ImageData)
            {
                oldWebImage = ImageData;
                var imgData = PluginManager.Instance.GetPlugin<SystemInfosProvider>()?.Settings?.CurrentMedia?.Cover;
                var id = Guid.NewGuid();
                if(imgData != null)
                {
                    // Each change writes the raw cover bytes to a new file, named by a fresh GUID,
                    // under the relative temp folder, and the client receives the matching
                    // /imagetemp/ path. An empty string tells the client there is no cover.
                    System.IO.File.WriteAllBytes("temp/" + id.ToString(), imgData);
                    return "/imagetemp/" + id.ToString();
                }
                else
                {
                    return "";
                }
            }
            // Null means the image is unchanged since the previous call.
            return null;
        }
        public void IncomingData(string data)
        {

        }

        public override string ComponentTypeName => "Media cover";

        [JsonIgnore]
        [Browsable(false)]
        public string Category => "Media informations";
    }
}
