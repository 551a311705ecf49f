/*
 * Groups template entries under a name, with an image and a help link that only this assembly can
 * set.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace TemplateFiller
{
    public class TemplateItemsGroup
    {
        public List<TemplateEntry> Entries { get; set; }
        public string GroupName { get; set; }

        public BitmapImage Image { get; internal set; }

        public string HelpUrl { get; internal set; }
    }
}
