// Written for the control remapper: the plugin that owns the remapper's settings, its
// worker and the roles started from outside; no file declared it. Built from its callers
// (ControlMapperInterface, ControlPicker, StreamDeckAction and its screen, the web part's
// ControlMapperController, the overlay window) and from ControlMapperPluginSettings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using TaltaZa;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper
{
    /// <summary>
    /// Roles are the names the outputs are mapped to. A role runs while a mapped input holds it or
    /// while an owner (the screen, the Stream Deck, the web page, ControlMapperInterface) has
    /// started it; each running role is a PluginManager input "ControlMapperPlugin.role", pressed
    /// when it starts and released when it stops.
    /// </summary>
    [PluginDescription("Remaps game controllers to a virtual controller, keys and SimHub controls through named roles.")]
    [PluginAuthor("SimHub")]
    [PluginName("Controls mapper")]
    [CertifiedPlugin]
    public partial class ControlMapperPlugin : IPlugin
    {
        /// <summary>
        /// A role stopped right after it started is still held this long, so the output sees it.
        /// </summary>
        private const int MinimumPressDuration = 50;

        private readonly List<RoleTrigger> roleTriggers = new List<RoleTrigger>();
        private readonly List<RoleTrigger> buttonRoleTriggers = new List<RoleTrigger>();
        private readonly List<RoleTrigger> axisRoleTriggers = new List<RoleTrigger>();

        internal ControlMapperPluginSettings controlMapperPluginSettings;
        internal RemapperWorker remapperWorker;

        public PluginManager PluginManager { get; set; }

        private string SettingsFile => PluginManager.GetCommonStoragePath("ControlMapperPluginSettings.json");

        public void Init(PluginManager pluginManager)
        {
            controlMapperPluginSettings = SettingsFile.FromJsonFileOrDefault<ControlMapperPluginSettings>() ?? new ControlMapperPluginSettings();
            controlMapperPluginSettings.OutputMapping.Init(false);
            remapperWorker = new RemapperWorker(controlMapperPluginSettings, GetStartedRoles, GetStartedAxisRoles, OnRoleChanged);
            remapperWorker.Start();
            Task.Run(() =>
            {
                try
                {
                    controlMapperPluginSettings.UpdateStreamDeckStatus();
                }
                catch (Exception ex)
                {
                    Logging.Current.Info("Control mapper: Stream Deck status unknown " + ex.Message);
                }
            });
        }

        public void End(PluginManager pluginManager)
        {
            remapperWorker?.Dispose();
            controlMapperPluginSettings?.ToJsonFile(SettingsFile);
        }

        private void OnRoleChanged(string role, bool started)
        {
            if (started)
                PluginManager?.TriggerInputPress(role, typeof(ControlMapperPlugin));
            else
                PluginManager?.TriggerInputRelease(role, typeof(ControlMapperPlugin));
        }

        /// <summary>
        /// Every role of the output mapping: buttons, keys, virtual buttons, then the axis roles
        /// (a centred axis gives "role -" and "role +").
        /// </summary>
        public List<string> GetAllRoles()
        {
            var mapping = controlMapperPluginSettings.OutputMapping.ControllerMapping;
            return mapping.Buttons.Where(i => i.HasRoleAssigned).Select(i => i.TargetRole)
                .Concat(mapping.Keys.Where(i => i.HasRoleAssigned).Select(i => i.TargetRole))
                .Concat(mapping.VirtualButtons.Where(i => i.HasRoleAssigned).Select(i => i.TargetRole))
                .Concat(mapping.Axis.Where(i => i.HasRoleAssigned).SelectMany(i => i.GetAllRoles()))
                .Distinct().ToList();
        }

        private bool IsKnownRole(string roleName) => !string.IsNullOrWhiteSpace(roleName) && GetAllRoles().Contains(roleName);

        private bool Start(List<RoleTrigger> triggers, string roleName, string ownerId, int duration)
        {
            if (!IsKnownRole(roleName))
                return false;
            lock (triggers)
            {
                triggers.RemoveAll(i => i.RoleName == roleName && i.OwnerId == ownerId);
                triggers.Add(new RoleTrigger { RoleName = roleName, OwnerId = ownerId, Duration = duration });
            }
            return true;
        }

        private bool Stop(List<RoleTrigger> triggers, string roleName, string ownerId)
        {
            lock (triggers)
            {
                var found = triggers.Where(i => i.RoleName == roleName && i.OwnerId == ownerId && i.EndedAt == null).ToList();
                foreach (var trigger in found)
                {
                    trigger.EndedAt = DateTime.UtcNow;
                    // Held until the minimum press duration from its start.
                    trigger.Duration = MinimumPressDuration;
                }
                return found.Any();
            }
        }

        private static List<string> Running(List<RoleTrigger> triggers)
        {
            lock (triggers)
            {
                triggers.RemoveAll(i => i.IsExpired);
                return triggers.Select(i => i.RoleName).ToList();
            }
        }

        private ICollection<string> GetStartedRoles() => Running(roleTriggers).Concat(Running(buttonRoleTriggers)).ToList();

        /// <summary>
        /// An axis role started from outside is at its full value.
        /// </summary>
        private IDictionary<string, double> GetStartedAxisRoles() => Running(roleTriggers).Concat(Running(axisRoleTriggers)).Distinct().ToDictionary(i => i, i => 1d);

        /// <summary>
        /// Starts a role for an owner until the same owner stops it.
        /// </summary>
        public bool StartRole(string roleName, string ownerId) => Start(roleTriggers, roleName, ownerId, int.MaxValue);

        public bool StopRole(string roleName, string ownerId) => Stop(roleTriggers, roleName, ownerId);

        /// <summary>
        /// Starts a role for the given time only (a press).
        /// </summary>
        public bool TriggerRole(string roleName, int durationMs = 100) => Start(roleTriggers, roleName, Guid.NewGuid().ToString(), Math.Max(durationMs, MinimumPressDuration));

        /// <summary>
        /// Starts a role on the outputs that are buttons (buttons, keys, virtual buttons) only.
        /// </summary>
        public bool StartButtonRole(string roleName, string ownerId) => Start(buttonRoleTriggers, roleName, ownerId, int.MaxValue);

        public bool StopButtonRole(string roleName, string ownerId) => Stop(buttonRoleTriggers, roleName, ownerId);

        /// <summary>
        /// Starts a role on the axis outputs only, at the axis' full value.
        /// </summary>
        public bool StartAxisRole(string roleName, string ownerId) => Start(axisRoleTriggers, roleName, ownerId, int.MaxValue);

        public bool StopAxisRole(string roleName, string ownerId) => Stop(axisRoleTriggers, roleName, ownerId);
    }
}
