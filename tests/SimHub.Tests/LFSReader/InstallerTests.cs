using System.IO;
using System.IO.Compression;
using System.Text;
using GameReaderCommon;
using TaltaZa.Shell;
using Xunit;

namespace SimHub.Tests.LFSReader
{
    public class InstallerTests
    {
        [Fact]
        public void PakIsUnpackedIntoTheModsFolderAndChecked()
        {
            // A unique root per run keeps runs from sharing files; the finally block removes the
            // whole tree.
            var root = Path.Combine(Path.GetTempPath(), "pak-" + System.Guid.NewGuid().ToString("N"));
            var mods = Path.Combine(root, "mods");
            Directory.CreateDirectory(root);
            try
            {
                var pak = Path.Combine(root, "install.pak");
                var source = Path.Combine(root, "source", "unpacked", "simhub", "lua");
                Directory.CreateDirectory(source);
                File.WriteAllText(Path.Combine(source, "extra.lua"), "-- extension");
                // Entries are relative to "source", so the archive holds
                // unpacked/simhub/lua/extra.lua, which must land under mods.
                ZipFile.CreateFromDirectory(Path.Combine(root, "source"), pak);

                var installer = new PakInstaller(pak, mods);
                // Before the install the target file does not exist, so the check fails.
                Assert.False(installer.IsValid());
                installer.Install();
                var target = Path.Combine(mods, "unpacked", "simhub", "lua", "extra.lua");
                Assert.Equal("-- extension", File.ReadAllText(target));
                Assert.True(installer.IsValid());

                // Changing only the contents must fail the check, so IsValid looks at more than
                // whether the file exists.
                File.WriteAllText(target, "-- changed");
                Assert.False(installer.IsValid());
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ShortcutTargetIsReadFromTheLinkInfo()
        {
            // Header (0x4C bytes, flags HasLinkTargetIDList | HasLinkInfo), an empty ID list, then
            // a LinkInfo with a local base path and an empty common path suffix.
            var path = Path.Combine(Path.GetTempPath(), "latest-" + System.Guid.NewGuid().ToString("N") + ".lnk");
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(0x4C);
            // Size and these 16 zero bytes plus the flags make 24 of the 0x4C header bytes.
            w.Write(new byte[16]);
            w.Write(0x3u);
            // The rest of the header: 0x4C - 24 = 52 zero bytes.
            w.Write(new byte[0x4C - 24]);
            w.Write((ushort)2); w.Write((ushort)0);                         // ID list of 2 bytes
            // The base path is NUL-terminated and encoded with the system code page.
            var basePath = Encoding.Default.GetBytes(@"C:\Users\me\AppData\Local\BeamNG.drive\0.32" + "\0");
            // 28 header bytes, the base path with its NUL, and 1 byte for the empty common path
            // suffix.
            var infoSize = 28 + basePath.Length + 1;
            w.Write(infoSize); w.Write(28); w.Write(1);                     // size, header size, VolumeIDAndLocalBasePath
            // Volume ID offset 0, local base path at 28, no network part, and the suffix right
            // after the base path's NUL.
            w.Write(0); w.Write(28); w.Write(0); w.Write(28 + basePath.Length);
            w.Write(basePath);
            w.Write((byte)0);
            File.WriteAllBytes(path, ms.ToArray());
            try
            {
                // The expected path has no trailing NUL, and the empty suffix adds nothing.
                Assert.Equal(@"C:\Users\me\AppData\Local\BeamNG.drive\0.32", ShellLinkHelper.ResolveShortcut(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
