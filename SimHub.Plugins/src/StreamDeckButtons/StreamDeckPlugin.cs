/*
 * Tracks the Stream Deck button hosts and refreshes them on each data update. Hosts are keyed by
 * button uid, host id and edit flag, so registering the same key again reuses its host. Every
 * access to Buttons locks the set itself, so DataUpdate never iterates while hosts are added or
 * removed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.GenericMHArgbDash.Widgets.Base;
using SimHub.Plugins.StreamDeckButtons.Models;
using TaltaZa.Extensions;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;

namespace SimHub.Plugins.StreamDeckButtons
{
	public class StreamDeckPlugin : IStreamDeckPlugin
	{
		public HashSet<StreamDeckButtonHost> Buttons { get; } = new HashSet<StreamDeckButtonHost>();

		public StreamDeckButtonHost RegisterButton(IStreamDeckButtonHostInterface source, StreamDeckButtonInstance buttonInstance, string hostUniqueId, bool edit)
		{
			lock (Buttons)
			{
				var existing = Buttons.FirstOrDefault(i => i.ButtonInstance.Uid == buttonInstance.Uid && i.HostUniqueId == hostUniqueId && i.IsEdit == edit);
				if (existing != null)
				{
					// A new settings object makes ButtonSettings drop the active state, so the
					// index is read first and written back. For example, index 2 restores the
					// third state if the new settings have three states; with two states the write
					// is ignored. The host keeps its original source.
					var activeStateIndex = existing.ActiveStateIndex;
					existing.ButtonInstance = buttonInstance;
					existing.ActiveStateIndex = activeStateIndex;
					Logging.Current.Debug($"Registered buttons {Buttons.Count}");
					return existing;
				}
			}

			lock (Buttons)
			{
				var newButton = new StreamDeckButtonHost(buttonInstance, source, hostUniqueId, edit);
				Buttons.Add(newButton);
				Logging.Current.Debug($"Registered buttons {Buttons.Count}");
				return newButton;
			}
		}

		public void UnRegisterButton(StreamDeckButtonInstance buttonInstance, string hostUniqueId, bool edit)
		{
			lock (Buttons) //We must ensure to not have a race condition against the update method.
			{
				var toUnRegister = Buttons.Where(i => i.ButtonInstance.Uid == buttonInstance.Uid && i.IsEdit == edit && i.HostUniqueId == hostUniqueId).ToList();
				Buttons.RemoveAll(toUnRegister.Contains);
				foreach (var button in toUnRegister)
				{
					// Stopping the removed hosts' states leaves no action running once their key
					// is gone.
					button.UnPressAll();
				}
				Logging.Current.Debug($"Registered buttons {Buttons.Count}");
			}
		}

		public PluginManager PluginManager { get; set; }

		public void End(PluginManager pluginManager)
		{

		}

		public void FinalizePlugin()
		{
		}

		public void Init(PluginManager pluginManager)
		{
			// These paths are relative to the working directory, and folders that already exist
			// are left as they are.
			System.IO.Directory.CreateDirectory("StreamDeckButtonsTemplates");
			System.IO.Directory.CreateDirectory("StreamDeckButtonsTemplates\\Defaults");
		}

		public void PluginManagerLoaded(PluginManager pluginManager)
		{

		}

		public void DataUpdate(PluginManager pluginManager, ref GameData data)
		{
			lock (Buttons) //We must ensure to not have a race condition against the registering/unregistering methods.
			{
				if (!Buttons.Any())
				{
					return;
				}

				foreach (var button in Buttons)
				{
					// Each host is updated with the NCalc engine of its own current settings.
					button.Update(button.ButtonSettings.NCalcEngineBase);
				}
			}
		}
	}
}
