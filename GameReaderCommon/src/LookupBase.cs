/*
 * Base for file-backed lookup tables: the constructor records the file name, starts a watcher on
 * that one file, then calls the subclass's LoadFile; each change event reloads it under syncRoot,
 * which subclasses also take when reading.
 */
using System.IO;
using System.Threading;

namespace GameReaderCommon
{
    public abstract class LookupBase
    {
        protected abstract void LoadFile(string fileName, bool reload);

        public LookupBase(string filename)
        {
            Filename = filename;
            CreateFileWatcher(Filename);
            LoadFile(filename, false);
        }

        public string Filename { get; }

        protected readonly object syncRoot = new object();

        /// <summary>
        /// The watched directory comes from the file's full path, so that directory must already
        /// exist for the watcher to start.
        /// </summary>
        private void CreateFileWatcher(string path)
        {
            // Create a new FileSystemWatcher and set its properties.
            var watcher = new FileSystemWatcher
            {
                Path = new FileInfo(Filename).DirectoryName,
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.DirectoryName,
                Filter = new FileInfo(Filename).Name,
            };

            // Add event handlers.
            watcher.Changed += OnChanged;

            // Begin watching.
            watcher.EnableRaisingEvents = true;
        }

        // Define the event handler.
        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            // Waits half a second so a save that raised the event can finish before the file is
            // read.
            Thread.Sleep(500);
            lock (syncRoot)
            {
                LoadFile(Filename, true);
            }
        }
    }
}
