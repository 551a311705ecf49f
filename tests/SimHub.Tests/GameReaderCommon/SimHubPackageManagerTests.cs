using System;
using System.IO;
using System.IO.Compression;
using SimHub.PackageManager;
using Xunit;

namespace SimHub.Tests.GameReaderCommon
{
    public class SimHubPackageManagerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "gsi2-pkg-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        [Fact]
        public void APackageIsUnpackedIntoTheProgramFolderAndThenCountsAsInstalled()
        {
            var content = Directory.CreateDirectory(Path.Combine(folder, "content", "_Addons", "NR2003")).Parent.Parent.FullName;
            File.WriteAllText(Path.Combine(content, "_Addons", "NR2003", "exporter.ini"), "map=SHNR2003");
            var packages = Directory.CreateDirectory(Path.Combine(folder, "packages")).FullName;
            ZipFile.CreateFromDirectory(content, Path.Combine(packages, "SimHub.NR2003.pak"));
            var program = Directory.CreateDirectory(Path.Combine(folder, "program")).FullName;
            var manager = new SimHubPackageManager { PackagesFolder = packages, InstallFolder = program };

            Assert.False(manager.IsInstalled("SimHub.NR2003"));
            Assert.True(manager.Install("SimHub.NR2003", false, false).Result);
            Assert.Equal("map=SHNR2003", File.ReadAllText(Path.Combine(program, "_Addons", "NR2003", "exporter.ini")));
            Assert.True(manager.IsInstalled("SimHub.NR2003"));

            Assert.False(manager.Install("SimHub.Missing", false, false).Result);
            Assert.False(manager.IsInstalled("SimHub.Missing"));
        }
    }
}
