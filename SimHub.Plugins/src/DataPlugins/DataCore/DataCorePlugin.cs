// Written for the data plugins: the core plugin that GraphicalDash's fuel behaviours and texts, the vJoy
// feeder (DataCorePlugin.ExternalScript.*) and the motion part name; no file declared it.
using System;
using System.Linq;
using GameReaderCommon;
using SimHub.Plugins.DataPlugins.DataCorePluginProperties;

namespace SimHub.Plugins.DataPlugins.DataCore
{
    /// <summary>
    /// Publishes the current game data as properties ("DataCorePlugin.GameData.&lt;name&gt;", from
    /// GameData and from its NewData status) and the computed fuel figures
    /// ("DataCorePlugin.Computed.Fuel_*") that ConsumptionStatsBuilder works out lap by lap.
    /// </summary>
    [PluginDescription("Publishes the game data as properties")]
    [PluginAuthor("SimHub")]
    [PluginName("Data core")]
    public class DataCorePlugin : PluginBase, IDataPlugin, ICorePlugin
    {
        /// <summary>
        /// Null until Init has run.
        /// </summary>
        public static DataCorePlugin Instance { get; private set; }

        public CoreProperties properties = new CoreProperties();

        public DataCorePluginSettings Settings { get; } = new DataCorePluginSettings();

        private readonly ConsumptionStatsBuilder fuelStats = new ConsumptionStatsBuilder("Fuel", data => data.NewData.Fuel);
        private Guid sessionId;

        public override void Init(PluginManager pluginManager)
        {
            Instance = this;
            properties.Attach(pluginManager, GetType());

            // Each public, non-indexed GameData property becomes "GameData.<name>"; the delegate
            // reads LastData at query time and yields null before any data has arrived.
            foreach (var property in typeof(GameData).GetProperties().Where(Readable))
            {
                var accessor = new PropertyAccessor(typeof(GameData), property.Name);
                pluginManager.AttachDelegate("GameData." + property.Name, GetType(), () => pluginManager.LastData == null ? null : accessor.GetValue(pluginManager.LastData));
            }
            foreach (var property in typeof(StatusDataBase).GetProperties().Where(Readable))
            {
                // A name GameData already has is skipped, so the GameData value wins and no name
                // is attached twice.
                if (typeof(GameData).GetProperty(property.Name) != null)
                {
                    continue;
                }
                var accessor = new PropertyAccessor(typeof(StatusDataBase), property.Name);
                pluginManager.AttachDelegate("GameData." + property.Name, GetType(), () => pluginManager.LastData?.NewData == null ? null : accessor.GetValue(pluginManager.LastData.NewData));
            }

            // Fuel figures restart with the session, like the SessionId check in DataUpdate, so
            // averages never mix sessions.
            pluginManager.SessionRestart += manager => fuelStats.Reset();
        }

        private static bool Readable(System.Reflection.PropertyInfo property)
        {
            // GetGetMethod only returns a public getter; indexers are left out because they cannot
            // be read without arguments.
            return property.GetGetMethod() != null && property.GetIndexParameters().Length == 0;
        }

        public override void End(PluginManager pluginManager)
        {
        }

        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            // While no game runs, nothing is updated and the properties keep their last values.
            if (!data.GameRunning || data.NewData == null)
            {
                return;
            }
            if (sessionId != data.SessionId)
            {
                sessionId = data.SessionId;
                fuelStats.Reset();
            }

            fuelStats.DataUpdate(pluginManager, ref data);

            // Clamped to 0, which also guards the division below: 30 liters at 2.5 per lap gives
            // 12 remaining laps.
            var perLap = Math.Max(0, fuelStats.LapAverage);
            properties.Computed_Fuel_LitersPerLap.Value = perLap;
            properties.Computed_Fuel_RemainingLaps.Value = perLap > 0 ? data.NewData.Fuel / perLap : 0;
            // Clamped at 0 like the average.
            properties.Computed_Fuel_LastLapConsumption.Value = Math.Max(0, fuelStats.GetTotalLapSum(data.NewData.CompletedLaps - 1));
            properties.Computed_Fuel_Percent.Value = data.NewData.FuelPercent;
        }
    }
}

namespace SimHub.Plugins.DataPlugins.DataCorePluginProperties
{
    /// <summary>
    /// The computed properties the data core plugin publishes under "Computed.".
    /// </summary>
    public class CoreProperties
    {
        public AttachedProperty<double> Computed_Fuel_LitersPerLap = new AttachedProperty<double>();
        public AttachedProperty<double> Computed_Fuel_RemainingLaps = new AttachedProperty<double>();
        public AttachedProperty<double> Computed_Fuel_LastLapConsumption = new AttachedProperty<double>();
        public AttachedProperty<double> Computed_Fuel_Percent = new AttachedProperty<double>();

        internal void Attach(PluginManager pluginManager, Type pluginType)
        {
            pluginManager.AttachProperty("Computed.Fuel_LitersPerLap", pluginType, Computed_Fuel_LitersPerLap);
            pluginManager.AttachProperty("Computed.Fuel_RemainingLaps", pluginType, Computed_Fuel_RemainingLaps);
            pluginManager.AttachProperty("Computed.Fuel_LastLapConsumption", pluginType, Computed_Fuel_LastLapConsumption);
            pluginManager.AttachProperty("Computed.Fuel_Percent", pluginType, Computed_Fuel_Percent);
        }
    }
}
