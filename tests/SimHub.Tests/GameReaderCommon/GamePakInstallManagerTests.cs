using System;
using System.IO;
using System.IO.Compression;
using GameReaderCommon;
using Xunit;

namespace SimHub.Tests.GameReaderCommon
{
    public class GamePakInstallManagerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "grc-pak-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        [Fact]
        public void APakIsInstalledIntoTheGameFolderAndCheckedFileByFile()
        {
            // Parent is the "content" folder, one level above "plugins".
            var content = Directory.CreateDirectory(Path.Combine(folder, "content", "plugins")).Parent.FullName;
            File.WriteAllText(Path.Combine(content, "plugins", "telemetry.ini"), "port=20777");
            var pak = Path.Combine(folder, "install.pak");
            // The archive holds plugins/telemetry.ini at its root, without the content folder, so
            // it unpacks to game/plugins/telemetry.ini.
            ZipFile.CreateFromDirectory(content, pak);
            var game = Directory.CreateDirectory(Path.Combine(folder, "game")).FullName;

            var manager = new GamePakInstallManagerAttribute(pak, null, null).CreateInstance();
            manager.SetSteamInstallPath(game);

            // Before configuring, the file is missing from the game folder.
            Assert.Equal(GameInstallStatus.NotInstalled, manager.GetInstallStatus());
            Assert.True(manager.ConfigureGame().Result);
            Assert.Equal("port=20777", File.ReadAllText(Path.Combine(game, "plugins", "telemetry.ini")));
            Assert.Equal(GameInstallStatus.Installed, manager.GetInstallStatus());

            // The status compares file contents: changing one installed file turns the status back
            // to NotInstalled.
            File.WriteAllText(Path.Combine(game, "plugins", "telemetry.ini"), "port=20778");
            Assert.Equal(GameInstallStatus.NotInstalled, manager.GetInstallStatus());
        }
    }
}
