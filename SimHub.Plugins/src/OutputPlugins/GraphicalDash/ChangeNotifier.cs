/*
 * Relays file and folder changes anywhere under a folder, including subfolders, through one
 * Changed event. A relative path is resolved against the current directory, and creations, edits,
 * deletions and renames all take the same path to subscribers.
 */
using System;
using System.IO;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    class ChangeNotifier
    {
        public string FolderName;

        public event FileSystemEventHandler Changed;

        public ChangeNotifier(string folderName)
        {
            var folder = new FileInfo(folderName).FullName;
            // With a blank full path no watcher is set up, so Changed never fires.
            if (String.IsNullOrWhiteSpace(folder))
            {
                return;
            }

            var w = new FileSystemWatcher
            {
                Path = folder,
                IncludeSubdirectories = true,
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size
            };
            w.Created += fileSystemWatcher_Change;
            w.Changed += fileSystemWatcher_Change;
            w.Deleted += fileSystemWatcher_Change;
            // RenamedEventArgs derives from FileSystemEventArgs, so renames can share the same
            // handler.
            w.Renamed += fileSystemWatcher_Change;
            w.EnableRaisingEvents = true;
        }

        void fileSystemWatcher_Change(object sender, FileSystemEventArgs e)
        {
            Changed?.Invoke(sender, e);
        }
    }
}
