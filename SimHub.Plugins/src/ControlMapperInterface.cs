/*
 * Lets callers start, stop or pulse roles on the control mapper plugin, and list the roles
 * assigned to its buttons, keys and virtual buttons. Each call looks the plugin up from the plugin
 * manager at that moment. When the plugin is absent, the action methods return false and the list
 * methods return null. StartRole and StopRole pass an owner id that is generated once per
 * instance; StartStopRole passes a duration instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins
{
	public class ControlMapperInterface
	{
		internal ControlMapperInterface()
		{
		}

		/// <summary>
		/// A random GUID string, fixed for the life of this instance, sent as the owner to
		/// StartRole and StopRole.
		/// </summary>
		string ownerId = Guid.NewGuid().ToString();

		/// <summary>
		/// Returns true only when the plugin is found and the action itself returns true.
		/// </summary>
		bool WithControlMapperPlugin(Func<SimHub.Plugins.OutputPlugins.ControlRemapper.ControlMapperPlugin, bool> action)
		{
			SimHub.Plugins.OutputPlugins.ControlRemapper.ControlMapperPlugin controlMapperPlugin = PluginManager.GetInstance().GetPlugin<SimHub.Plugins.OutputPlugins.ControlRemapper.ControlMapperPlugin>();
			if (controlMapperPlugin != null)
			{
				if (action(controlMapperPlugin))
				{
					return true;
				}
			}
			return false;
		}

		public bool StartRole(string roleName)
		{
			return WithControlMapperPlugin(p => p.StartRole(roleName, ownerId));
		}

		public bool StopRole(string roleName)
		{
			return WithControlMapperPlugin(p => p.StopRole(roleName, ownerId));
		}

		public bool StartStopRole(string roleName, int durationMs)
		{
			return WithControlMapperPlugin(p => p.TriggerRole(roleName, durationMs));
		}

		/// <summary>
		/// Get the serie of available buttons roles
		/// </summary>
		public List<string> GetAvailableButtonRoles()
		{
			SimHub.Plugins.OutputPlugins.ControlRemapper.ControlMapperPlugin controlMapperPlugin = PluginManager.GetInstance().GetPlugin<SimHub.Plugins.OutputPlugins.ControlRemapper.ControlMapperPlugin>();
			if (controlMapperPlugin != null)
			{
				// Only slots with a role assigned are included, so the list may be empty. Role
				// names are not deduplicated.
				return controlMapperPlugin.controlMapperPluginSettings.OutputMapping.ControllerMapping.Buttons.Where(i => i.HasRoleAssigned).Select(i => i.TargetRole).ToList();
			}
			return null;
		}

		/// <summary>
		/// Get the serie of available keyboard simulated keys roles
		/// </summary>
		public List<string> GetAvailableKeyboardSimulatedKeysRoles()
		{
			SimHub.Plugins.OutputPlugins.ControlRemapper.ControlMapperPlugin controlMapperPlugin = PluginManager.GetInstance().GetPlugin<SimHub.Plugins.OutputPlugins.ControlRemapper.ControlMapperPlugin>();
			if (controlMapperPlugin != null)
			{
				// Same filter as the button list, applied to simulated keyboard keys.
				return controlMapperPlugin.controlMapperPluginSettings.OutputMapping.ControllerMapping.Keys.Where(i => i.HasRoleAssigned).Select(i => i.TargetRole).ToList();
			}
			return null;
		}

		/// <summary>
		/// Get the serie of available simhub gui buttons roles
		/// </summary>
		public List<string> GetAvailableSimHubControlRoles()
		{
			SimHub.Plugins.OutputPlugins.ControlRemapper.ControlMapperPlugin controlMapperPlugin = PluginManager.GetInstance().GetPlugin<SimHub.Plugins.OutputPlugins.ControlRemapper.ControlMapperPlugin>();
			if (controlMapperPlugin != null)
			{
				// Same filter again, applied to the virtual buttons.
				return controlMapperPlugin.controlMapperPluginSettings.OutputMapping.ControllerMapping.VirtualButtons.Where(i => i.HasRoleAssigned).Select(i => i.TargetRole).ToList();
			}
			return null;
		}
	}
}
