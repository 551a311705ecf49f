using System;
using System.IO;

namespace SimHub.Tests
{
    /// <summary>
    /// Runs each test in a new temporary folder made the working folder, as the program's files are
    /// read and written relative to it; the previous working folder comes back and the folder goes
    /// after the test.
    /// </summary>
    public abstract class WorkingFolderTests : IDisposable
    {
        protected readonly string root = Path.Combine(Path.GetTempPath(), "WorkingFolderTests" + Guid.NewGuid().ToString("N"));
        private readonly string previousFolder = Environment.CurrentDirectory;

        protected WorkingFolderTests()
        {
            Directory.CreateDirectory(root);
            Environment.CurrentDirectory = root;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previousFolder;
            Directory.Delete(root, true);
        }
    }
}
