using System;
using System.IO;
using System.Linq;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// What the web dashboards use of an image: the address browsers load it from, its hash, and
    /// the lookup of an image by the name and extension that address carries.
    /// </summary>
    public partial class DashboardImage
    {
        /// <summary>
        /// The address a web dashboard loads the image from (set when the dashboard is sent to browsers).
        /// </summary>
        public string WebPath { get; set; }

        /// <summary>
        /// The MD5 of the image bytes, as lowercase hexadecimal; null without data.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string MD5
        {
            get
            {
                if (Data == null)
                    return null;
                using (var md5 = System.Security.Cryptography.MD5.Create())
                    return string.Concat(md5.ComputeHash(Data).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// True when the image holds bytes without the name and extension it is found by (items name
        /// it, browsers ask for it by name + extension); EditorModel.Save(true) names such images.
        /// </summary>
        public bool HasInternalData()
        {
            return Data != null && (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Extension));
        }

        /// <summary>
        /// The bytes of the image whose name + extension is ressourceName in the dashboard file; null
        /// when the file or the image is missing.
        /// </summary>
        public static byte[] GetImageFromRessources(string dashboardFile, string ressourceName)
        {
            if (!File.Exists(dashboardFile))
                return null;
            var images = EditorModel.LoadFromFile(dashboardFile, false).Dashboard.Images;
            return images.FirstOrDefault(i => string.Equals(i.Name + i.Extension, ressourceName, StringComparison.OrdinalIgnoreCase))?.Data;
        }
    }
}
