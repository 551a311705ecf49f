using System;
using System.IO;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using Xunit;

namespace SimHub.Tests.GraphicalDash
{
    /// <summary>
    /// The files the dashboard editors offer (videos, animations, widgets) are those beside the dashboard file.
    /// </summary>
    public class EditorFilesTests : IDisposable
    {
        /// <summary>
        /// The dashboard folder is named MyDash inside a unique parent, and Dispose deletes the
        /// parent.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "EditorFilesTests" + Guid.NewGuid().ToString("N"), "MyDash");

        public void Dispose()
        {
            Directory.Delete(Path.GetDirectoryName(folder), true);
        }

        [Fact]
        public void EditorsListTheDashboardsOwnVideosAnimationsAndWidgets()
        {
            Directory.CreateDirectory(Path.Combine(folder, "Videos"));
            Directory.CreateDirectory(Path.Combine(folder, "Gifs"));
            // Only Videos/intro.mp4 matches "*.mp4". The other .djson beside MyDash.djson counts
            // as a widget, while the dashboard's own file and notes.txt do not.
            foreach (var file in new[] { "MyDash.djson", "Tyres.djson", "notes.txt", "Videos/intro.mp4", "Videos/loop.webm", "Gifs/flag.gif" })
                File.WriteAllText(Path.Combine(folder, file), "");
            var model = new EditorModel { FileName = Path.Combine(folder, "MyDash.djson") };

            Assert.Equal(new[] { "intro.mp4" }, model.GetVideosForTemplate("*.mp4"));
            Assert.Equal(new[] { "flag.gif" }, model.GetGifsForTemplate("*.gif"));
            // A pattern with no matching files gives an empty list.
            Assert.Empty(model.GetGifsForTemplate("*.apng"));
            Assert.Equal(new[] { "Tyres.djson" }, model.GetWidgetsForTemplate());
        }
    }
}
