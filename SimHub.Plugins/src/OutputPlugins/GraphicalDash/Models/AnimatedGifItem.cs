/*
 * Exposes a dash item whose only editable setting is an animation file name, and builds three
 * locations for that file from it on each read: an escaped local web path, a loopback URL made
 * from that path and the plugin's web port, and an absolute file-system path. The file name is
 * joined to the owning editor's gifs folder, and each derived value is null while the folder or
 * the name is missing. Changing the file raises redraw notices for the three derived values and
 * then for the file itself.
 */
using System;
using System.ComponentModel;
using System.IO;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.EditorControls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    [DesignerIcon("/SimHub.Plugins;component/Resources/comp_video.png")]
	[Obsolete]
	public class AnimatedGifItem : DrawableItem
    {
        /// <summary>
        /// The properties whose change needs the item drawn again (each named as the property).
        /// </summary>
        private enum DrawnProperties { AnimationFile, GifFullPath, GifPath, GifUrl }


        #region Drawn properties
        private string _AnimationFile;
        #endregion

        #region NOT Drawn properties
	    [JsonIgnore]
	    [Browsable(false)]
        public override bool ShowRefreshWarn => false;

        #endregion

        #region Bindable properties

	    [System.ComponentModel.Category("Gif")]
	    [Editor(typeof(GifsAPNGEditor),typeof(GifsAPNGEditor))]
	    public string AnimationFile
	    {
	        get
	        {
	            return _AnimationFile;
	        }
	        set
	        {
	            // Ordinal comparison, so a change of letter case alone counts as a new file and
	            // raises the notices.
	            if( !string.Equals(_AnimationFile, value, StringComparison.Ordinal) )
	            {
	                _AnimationFile = value;
                    NotifyRedrawNeeded(DrawnProperties.GifPath);
                    NotifyRedrawNeeded(DrawnProperties.GifUrl);
                    NotifyRedrawNeeded(DrawnProperties.GifFullPath);
                    NotifyRedrawNeeded(DrawnProperties.AnimationFile);
                }
            }
        }

        #endregion

        [Browsable(false)]
	    public override string ComponentTypeName => "Animated Gif/APNG";

        [Browsable(false)]
	    [NoBinding]
	    public string GifPath
	    {
	        get
	        {
	            if (Owner?.Editor?.GifsFolder == null || AnimationFile == null)
	                return null;
	            // Escaping the whole joined path keeps it as one query value: folder C:\g and file
	            // a.gif give gifPath=C%3A%5Cg%5Ca.gif.
	            return "/dash/gif/dummy.gif?gifPath=" + Uri.EscapeDataString(Path.Combine(Owner.Editor.GifsFolder, AnimationFile));
	        }
	    }

        [Browsable(false)]
	    [NoBinding]
	    public string GifFullPath
	    {
	        get
	        {
	            if (Owner?.Editor?.GifsFolder == null || AnimationFile == null)
	                return null;
	            return new FileInfo(Path.Combine(Owner.Editor.GifsFolder, AnimationFile)).FullName;
	        }
	    }

	    [Browsable(false)]
	    [JsonIgnore]
	    [WebIgnore]
        public string GifUrl
	    {
	        get
	        {
	            // A null or blank GifPath yields null rather than a bare host URL.
	            if(!string.IsNullOrWhiteSpace(GifPath))
	                return "http://127.0.0.1:" + GraphicalDashPlugin.WebPort.ToString() + GifPath;
	            return null;
	        }
        }
    }
}
