// Stand-in for AvalonDock's XmlLayoutSerializer (outside library, not served): saves a DockingManager's
// layout as XML and restores it. The layout of this stand-in is its floating windows: each one's place,
// size and content id. On restore, LayoutSerializationCallback is raised for each saved entry whose
// window is still open, with that window's content, and the handler's Content is put back into it.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AvalonDock.Controls;

namespace AvalonDock.Layout.Serialization
{
    public class LayoutSerializationCallbackEventArgs : EventArgs
    {
        public LayoutSerializationCallbackEventArgs(string contentId, object content)
        {
            ContentId = contentId;
            Content = content;
        }

        public string ContentId { get; }

        public object Content { get; set; }
    }

    public class XmlLayoutSerializer
    {
        private readonly DockingManager manager;

        public XmlLayoutSerializer(DockingManager manager)
        {
            this.manager = manager;
        }

        public event EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;

        public void Serialize(Stream stream)
        {
            var root = new XElement("LayoutRoot", manager.FloatingWindows.Select(w => new XElement("FloatingWindow",
                new XAttribute("ContentId", ContentIdOf(w)),
                new XAttribute("Left", Text(w.Left)), new XAttribute("Top", Text(w.Top)),
                new XAttribute("Width", Text(w.Width)), new XAttribute("Height", Text(w.Height)))));
            root.Save(stream);
        }

        public void Serialize(string filepath)
        {
            using (var stream = File.Create(filepath))
                Serialize(stream);
        }

        public void Deserialize(string filepath)
        {
            using (var stream = File.OpenRead(filepath))
                Deserialize(stream);
        }

        public void Deserialize(Stream stream)
        {
            var root = XElement.Load(stream);
            var windows = manager.FloatingWindows.ToList();
            foreach (var entry in root.Elements("FloatingWindow"))
            {
                string contentId = (string)entry.Attribute("ContentId");
                var window = windows.FirstOrDefault(w => ContentIdOf(w) == contentId);
                if (window == null)
                {
                    continue;
                }
                window.Left = Number(entry, "Left");
                window.Top = Number(entry, "Top");
                window.Width = Number(entry, "Width");
                window.Height = Number(entry, "Height");
                var args = new LayoutSerializationCallbackEventArgs(contentId, window.Content);
                LayoutSerializationCallback?.Invoke(this, args);
                window.Content = args.Content;
            }
        }

        /// <summary>The content's ContentId property when it has one (as the pane view models do), else its type name.</summary>
        private static string ContentIdOf(LayoutFloatingWindowControl window)
        {
            var content = window.Content;
            return content?.GetType().GetProperty("ContentId")?.GetValue(content) as string ?? content?.GetType().FullName ?? string.Empty;
        }

        private static string Text(double value) => value.ToString("R", CultureInfo.InvariantCulture);

        private static double Number(XElement entry, string name) => double.Parse((string)entry.Attribute(name), CultureInfo.InvariantCulture);
    }
}
