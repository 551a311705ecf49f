using System;
using System.IO;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Dock;
using SimHub.Tests.WelraLix;
using Xunit;

namespace SimHub.Tests.GraphicalDash
{
    /// <summary>
    /// Dash studio's saves: Ctrl+S writes the dashboard light, closing it runs the full save that
    /// renders its first screen to the preview beside it (WPF rendering: Windows only).
    /// </summary>
    public class EditorSaveTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "EditorSaveTests" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [WpfFact]
        public void LightSaveWritesTheDashboardAndClosingItWritesItsPreview()
        {
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "MyDash.djson");
            StaThread.Run(() =>
            {
                var model = EditorModel.GetEmptyModel(file, true);
                model.Save(false);
                Assert.True(File.Exists(file));
                Assert.False(File.Exists(file + ".png"));

                Assert.True(Workspace.This.Close(Workspace.This.Open(model), null));
                Assert.True(File.Exists(file + ".png"));
            });
        }
    }
}
