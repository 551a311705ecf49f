/*
 * Loads user JavaScript extension files from a directory and caches them. A file watcher can be
 * set up to invalidate that cache. Watcher events are debounced on the UI dispatcher. The cache is
 * cleared only once no .js file is write-locked. Clearing drops the list, increments Version and
 * raises OnChange. The next GetJSExtensions call then reads the files again.
 */
using Acornima.Ast;
using Jint;
using Jint.Native;
using Jint.Native.Function;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
	public class JSExtension
	{
		public JSExtension(string fileName, string content)
		{
			FileName = fileName;
			Content = content;
		}

		public string FileName { get; }
		public string Content { get; }
		/// <summary>
		/// Filled lazily by JSHelper.LoadJSExtensions. A reload creates new JSExtension objects, so
		/// edited files are parsed again.
		/// </summary>
		internal Jint.Prepared<Script>? ParsedScript { get; set; }
	}
	internal class JSExtensionsHelper
	{ 
		/// <summary>
		/// Shared instance that watches a relative "JavascriptExtensions" folder, resolved to a
		/// full path from the current directory.
		/// </summary>
		public static JSExtensionsHelper DefaultHelper { get; } = new JSExtensionsHelper("JavascriptExtensions", true);


		private List<JSExtension> Scripts;

		private System.IO.FileSystemWatcher fileSystemWatcher;
		private TaltaZa.WPF.DebounceDispatcher debounceTimer = new TaltaZa.WPF.DebounceDispatcher();
		public event EventHandler<System.EventArgs> OnChange;

		/// <summary>
		/// With watchChanges the directory is created up front, since the watcher needs an existing
		/// path. Every create, rename, delete or change of a .js file, in subfolders too, triggers
		/// FileChanged.
		/// </summary>
		public JSExtensionsHelper(string directory, bool watchChanges) 
		{
			WatchDirectory = directory;
			if (watchChanges)
			{
				fileSystemWatcher = new System.IO.FileSystemWatcher();
				Directory.CreateDirectory(WatchDirectory);
				fileSystemWatcher.Path = new DirectoryInfo(WatchDirectory).FullName;
				fileSystemWatcher.Filter = "*.js";
				fileSystemWatcher.IncludeSubdirectories = true;
				fileSystemWatcher.Created += (s, e) => {
					FileChanged();
				};

				fileSystemWatcher.Renamed += (s, e) => {
					FileChanged();
				};
				
				fileSystemWatcher.Deleted += (s, e) => {
					FileChanged();
				};
				fileSystemWatcher.Changed += (s, e) => {
					FileChanged();
				};
				fileSystemWatcher.EnableRaisingEvents = true;
			}
		}
		/// <summary>
		/// Incremented on each cache clear, so holders of older scripts can tell the set is stale.
		/// </summary>
		public int Version { get; private set; }

		public string WatchDirectory { get; }

		/// <summary>
		/// Watcher events arrive off the UI thread. They are pushed onto the application
		/// dispatcher, where rapid bursts collapse into one ClearCache call 500 ms after the last
		/// event. This requires a running WPF Application.
		/// </summary>
		private void FileChanged()
		{
			System.Windows.Application.Current.Dispatcher.Invoke(() => {
				debounceTimer.Debounce((500), (o) =>
				{

					ClearCache();

				}, null);
			});


		}

		private void ClearCache()
		{
			foreach (var jsFilePath in System.IO.Directory.GetFiles(WatchDirectory, "*.js"))
			{
				var jsFile = new FileInfo(jsFilePath);
				// A file still being written would read partially, so the whole clear is retried
				// after 1000 ms instead.
				if (IsLocked(jsFile))
				{
					debounceTimer.Debounce(1000, (o) =>
					{
						ClearCache();
					}, null);

					return;
				}
			}

			Scripts = null;
			Version++;
			Logging.Current.Info("Clearing JS extensions cache, changes detected in " + WatchDirectory);
			OnChange?.Invoke(this, new EventArgs());
		}


		/// <summary>
		/// Probes by opening the file for writing; any failure, not only a sharing violation,
		/// counts as locked.
		/// </summary>
		public static bool IsLocked(FileInfo f)
		{
			try
			{
				File.OpenWrite(f.FullName).Close();
				return false;
			}
			catch (Exception)
			{
				return true;
			}
		}
		/// <summary>
		/// Double-checked lazy load: the fast path reads the cached list without locking. Only the
		/// first caller after a clear loads the files while holding the lock.
		/// </summary>
		public IEnumerable<JSExtension> GetJSExtensions()
		{
			var scripts = Scripts;
			if (scripts == null)
			{
				lock(typeof(JSExtensionsHelper))
				{
					scripts = Scripts;
					if (scripts == null)
					{
						Scripts = scripts = LoadJSExtensions();
					}
				}
			}
			return scripts;
		}

		/// <summary>
		/// Reads only .js files at the top level of the directory. On any error it logs and returns
		/// the extensions read so far, possibly an empty list.
		/// </summary>
		private List<JSExtension> LoadJSExtensions()
		{
			List<JSExtension> results = new List<JSExtension>();
			try
			{
				if (!Directory.Exists(WatchDirectory))
				{
					Directory.CreateDirectory(WatchDirectory);
				}
				 
				foreach (var jsFile in Directory.GetFiles(WatchDirectory, "*.js"))
				{ 
					results.Add(new JSExtension(jsFile, EncryptedFileReader.ReadEncryptedFile(jsFile)));
				}
			}
			catch (Exception ex)
			{
				Logging.Current.Error("Error while reading javascript extensions in " + WatchDirectory + " : " + ex.ToString());
			}
			return results;
		}
	}
}
