/*
 * Data carried when dashboard items are copied: the items, their widget dependencies, the source
 * dash name and the images they use as name, extension and raw bytes.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class CopyImage
    {
        public string Name { get; set; }
        public string Extension { get; set; }
        public byte[] Data { get; set; }
    }

    public class CopyData
    {
        public List<DrawableItem> Items { get; set; }
        public List<string> WidgetDependencies { get; set; }
        public string SourceDash { get; set; }
        public List<CopyImage> Images { get; set; }
    }
}
