/*
 * Captures a charting workspace as the AvalonDock layout in XML bytes plus the tools the user
 * added, and restores both. Saving keeps only tools whose IsDynamic is true. Loading first
 * replaces the workspace's dynamic tools with the saved ones and then applies the layout, so the
 * tools are in place when the layout is read.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AvalonDock;
using AvalonDock.Layout.Serialization;
using TaltaZa.Extensions;

namespace SimHub.Plugins.ChartingWindow {
    public class SavedWorkspace {
        public byte[] Layout { get; set; }

        public static SavedWorkspace ToSavedWorkspace(ChartingWorkSpace workspace, DockingManager dockManager) {
            var savedWorkspace = new SavedWorkspace();


            using (var stream = new MemoryStream()) {
                var serializer = new XmlLayoutSerializer(dockManager);
                serializer.Serialize(stream);

                stream.Position = 0;

                byte[] bytes = stream.ToArray();
                savedWorkspace.Layout = bytes;
            }

            // Built-in tools, whose IsDynamic is false, are left out here and left untouched on
            // load.
            savedWorkspace.ToolViewModels = workspace.Tools.Where(i => i.IsDynamic).ToList();

            return savedWorkspace;
        }

        public void Load(ChartingWorkSpace workspace, DockingManager dockManager) {
            workspace.Tools.RemoveAll(i => i.IsDynamic);

            workspace.Tools.AddAll(this.ToolViewModels);

            var serializer = new XmlLayoutSerializer(dockManager);
            serializer.LayoutSerializationCallback += (s, args) => {
                args.Content = args.Content;
            };

            using (var reader = new MemoryStream(Layout)) {
                serializer.Deserialize(reader);
            }
        }

        public List<ToolViewModel> ToolViewModels { get; private set; } = new List<ToolViewModel>();
    }
}
