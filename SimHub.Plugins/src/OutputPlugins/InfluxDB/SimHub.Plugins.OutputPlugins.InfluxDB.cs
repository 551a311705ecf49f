/*
 * Streams game telemetry to an InfluxDB collector that batches writes every half second. While a
 * game is running and not paused, DataUpdate gathers each FeedbackData property marked with
 * LogToInfluxAttribute into a field dictionary. When the car is moving and both calibration
 * averages are positive, it also adds wheel rotation-to-speed figures. It then writes one
 * "telemetry" point tagged with game, car and track. Init must run before DataUpdate, since it
 * creates the calibration settings manager that DataUpdate reads.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using InfluxDB.Collector;
using SimHub.Plugins.DataPlugins.ShakeItV3;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SimHub.Plugins.OutputPlugins.InfluxDB
{
    public class InfluxDBPlugin : IDataPlugin
    {
        /// <summary>
        /// The static constructor runs once per type, so all plugin instances share the single
        /// global collector configured here.
        /// </summary>
        static InfluxDBPlugin()
        {
            // this needs to be set somewhere before using the API, only once
            Metrics.Collector = new global::InfluxDB.Collector.CollectorConfiguration()
                .Tag.With("host", System.Environment.GetEnvironmentVariable("COMPUTERNAME"))
                .Batch.AtInterval(TimeSpan.FromSeconds(0.5))
                .WriteTo.InfluxDB("http://localhost:8086", "telemetry", null, null)
                .CreateCollector();
        }

        public PluginManager PluginManager { get; set; }

        /// <summary>
        /// The property list is built once per instance by reflection, with inherited attributes
        /// included, so the per-frame loop only reads values.
        /// </summary>
        private PropertyInfo[] propertiesToLog = typeof(GameReaderCommon.Feedback.FeedbackData)
            .GetProperties()
            .Where(i => i.GetCustomAttributes(typeof(LogToInfluxAttribute), true).Count() > 0).ToArray();

        private CalibrationSettingsManager calibrationSettings;

        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            // Both snapshots must exist, and NewData supplies every logged value and tag.
            if (data.OldData != null && data.NewData != null)
            {
                if (data.GameRunning && !data.GamePaused)
                {
                    Dictionary<string, object> fields = new Dictionary<string, object>();

                    foreach (PropertyInfo p in propertiesToLog)
                    {
                        // Fields are keyed by property name, so each logged property appears once
                        // per point.
                        fields.Add(p.Name, p.GetValue(data.NewData.FeedbackData));
                    }

                    // Calibration settings are looked up by the current game name.
                    var calibration = this.calibrationSettings.GetSettings(pluginManager.GameName).GetCalibratedFeedback(pluginManager.GameManager.GetFeedbackCapabilities(), data);

                    // Ratios are skipped at standstill, where dividing by a zero speed gives no
                    // usable figure.
                    if (data.NewData.SpeedKmh > 0)
                    {
                        var rearCalibration = calibration.CalibrationDataProvider.GetRPSToSpeedCalibration(data, true, false).GetAverage();
                        var frontCalibration = calibration.CalibrationDataProvider.GetRPSToSpeedCalibration(data, false, false).GetAverage();

                        // Example: a wheel turning at 10 RPS at 50 km/h gives a raw figure of 0.2,
                        // and against a calibration average of 0.25 the ratio is 0.8.
                        if (rearCalibration > 0 && frontCalibration > 0)
                        {
                            fields.Add("FrontLeftWheelRPSToSpeedRatio", (data.NewData.FeedbackData.FrontLeftWheelRPS / data.NewData.SpeedKmh) / rearCalibration);
                            fields.Add("FrontRightWheelRPSToSpeedRatio", (data.NewData.FeedbackData.FrontRightWheelRPS / data.NewData.SpeedKmh) / rearCalibration);
                            fields.Add("RearLeftWheelRPSToSpeedRatio", (data.NewData.FeedbackData.RearLeftWheelRPS / data.NewData.SpeedKmh) / frontCalibration);
                            fields.Add("RearRightWheelRPSToSpeedRatio", (data.NewData.FeedbackData.RearRightWheelRPS / data.NewData.SpeedKmh) / frontCalibration);

                            // The raw figures are logged alongside the ratios without any
                            // calibration applied.
                            fields.Add("FrontLeftWheelRPSToSpeed", (data.NewData.FeedbackData.FrontLeftWheelRPS / data.NewData.SpeedKmh));
                            fields.Add("FrontRightWheelRPSToSpeed", (data.NewData.FeedbackData.FrontRightWheelRPS / data.NewData.SpeedKmh));
                            fields.Add("RearLeftWheelRPSToSpeed", (data.NewData.FeedbackData.RearLeftWheelRPS / data.NewData.SpeedKmh));
                            fields.Add("RearRightWheelRPSToSpeed", (data.NewData.FeedbackData.RearRightWheelRPS / data.NewData.SpeedKmh));
                        }
                    }

                    // The point joins the collector's batch and is sent at the batch interval.
                    Metrics.Write("telemetry", fields, new Dictionary<string, string>
                    {
                        { "game", pluginManager.GameName },
                        { "car", data.NewData.CarModel },
                        { "track", data.NewData.TrackIdWithConfig }
                    });
                }
            }
        }

        /// <summary>
        /// The plugin holds no resources of its own to release here.
        /// </summary>
        public void End(PluginManager pluginManager)
        {
        }

        public void Init(PluginManager pluginManager)
        {
            calibrationSettings = new CalibrationSettingsManager("InfluxDB");
        }
    }
}
