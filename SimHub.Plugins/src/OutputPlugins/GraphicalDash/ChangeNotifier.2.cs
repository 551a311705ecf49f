/*
 * Watches a folder and its subfolders for created, changed, deleted and renamed files or
 * directories, and re-raises every such event through a single Changed event.
 */
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
	class ChangeNotifier
	{
		public string FolderName;
		public event FileSystemEventHandler Changed;

		public ChangeNotifier(string folderName)
		{
			// FullName resolves a relative folder name against the current directory.
			var pathToWatch = new FileInfo(folderName).FullName;

			// Returning here leaves no watcher, so Changed is never raised.
			if (string.IsNullOrWhiteSpace(pathToWatch))
				return;

			var watcher = new FileSystemWatcher();
			watcher.Path = pathToWatch;
			watcher.IncludeSubdirectories = true;

			// Watch for changes in file and directory names, sizes and LastWrite times.
			watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite;
			
			// Add event handlers.
			watcher.Created += new FileSystemEventHandler(fileSystemWatcher_Change);
			watcher.Changed += new FileSystemEventHandler(fileSystemWatcher_Change);
			watcher.Deleted += new FileSystemEventHandler(fileSystemWatcher_Change);
			// RenamedEventArgs derives from FileSystemEventArgs, so the same handler serves
			// renames too.
			watcher.Renamed += new RenamedEventHandler(fileSystemWatcher_Change);
			
			// Begin watching.
			watcher.EnableRaisingEvents = true;
		}

		private void fileSystemWatcher_Change(object sender, FileSystemEventArgs e)
		{
			Changed?.Invoke(sender, e);
		}
	}
}
