/*
 * Turns SimHub game telemetry into motion-axis commands and a live preview. Init builds the model,
 * lists the output types found, then creates and enables one serial output. On each DataUpdate
 * while the game runs unpaused, roll and pitch are scaled and clamped. They are mixed into four
 * axis values, each smoothed by its own filter, and sent out once the interface is Ready. The
 * preview values are updated whether or not they were sent. End disables the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GameReaderCommon;
using SimHub.Plugins;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core.Models;
using SimHub.Plugins.Motion.Core.UI;
using SimHub.Plugins.Motion.Outputs.Serial;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Core
{
    [CertifiedPlugin]
    [PluginAuthor("Example Author")]
    [PluginName("Motion")]
    [PluginDescription("Controls various motion systems.")]
    public class MotionPlugin
    {
        public string LeftMenuTitle => null;
        public MainModel MainModel { get; private set; }
        public PluginManager PluginManager { get; set; }
        public int Priority => 3;

        public string IconName => "SeatReclineExtra";

        public ImageSource PictureIcon => null;

        /// <summary>
        /// One filter per axis, because each keeps its own history of past samples; sharing one
        /// filter would mix the axes' histories.
        /// </summary>
        private FIRFilter test1 = new FIRFilter();
        private FIRFilter test2 = new FIRFilter();
        private FIRFilter test3 = new FIRFilter();
        private FIRFilter test4 = new FIRFilter();

        private SerialOutput output;

        private Resolver MotionOutputInterfaceResolver = PluginFinder.GetResolver("MotionOutputInterface", typeof(IMotionOutputInterface));

        /// <summary>
        /// Requires Init to have run first, since both branches dereference MainModel.
        /// </summary>
        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            if (data.GameRunning && !data.GamePaused && output != null)
            {
                if (output.GetInterfaceStatus() == InterfaceStatus.Ready)
                {
                    // Roll is divided by 20 and pitch by 7, then clamped to -1..1. For example,
                    // roll 10 gives 0.5 and roll 30 gives 1.5, which is clamped to 1.
                    var roll = (data.NewData.OrientationRoll / 20).Clamp(-1, 1);
                    var pitch = (data.NewData.OrientationPitch / 7).Clamp(-1, 1);

                    // Axis order: -pitch, pitch, roll+pitch, -roll+pitch, so the last two can
                    // reach ±2. With roll 0.5 and pitch 0.5, the settled outputs are -0.5, 0.5,
                    // 1.0 and 0.0.
                    output.SetAxisValues(new[]
                    {
                        test1.process(-pitch),
                        test4.process(pitch),
                        test2.process(roll + pitch),
                        test3.process(-roll + pitch)

                    });
                }

                // Runs even when the interface is not Ready, so the preview follows the game while
                // no commands are sent.
                SetPreviewData(data);
            }
            else
            {
                // Reached when the game is stopped or paused or no output exists; the preview
                // drops back to zero.
                ResetPreviewData();
            }
        }

        private void ResetPreviewData()
        {
            MainModel.MotionStatus.Yaw = 0;
            MainModel.MotionStatus.Pitch = 0;
            MainModel.MotionStatus.Roll = 0;
            MainModel.MotionStatus.GameRunning = false;
        }

        private void SetPreviewData(GameData data)
        {
            MainModel.MotionStatus.Yaw = data.NewData.OrientationYaw;
            // Pitch is negated for display only; the axis values above use the telemetry sign.
            MainModel.MotionStatus.Pitch = -data.NewData.OrientationPitch;
            MainModel.MotionStatus.Roll = data.NewData.OrientationRoll;
            MainModel.MotionStatus.GameRunning = true;


        }

        public void End(PluginManager pluginManager)
        {
            output.DisableOutput();

        }

        public void FinalizePlugin()
        {
        }

        public Control GetWPFSettingsControl(PluginManager pluginManager)
        {
            // Returns a new preview bound to the same MainModel that DataUpdate writes to, so the
            // view updates through PropertyChanged.
            return new MotionPreview() { DataContext = MainModel };
        }

        public void Init(PluginManager pluginManager)
        {
            // The model must exist before the output is enabled, because DataUpdate writes preview
            // values into it.
            MainModel = new MainModel();
            MainModel.AvailableOutputs = GetAvailableOutputs();
            output = new SerialOutput();
            output.EnableOutput();
        }

        private List<MotionOutputInterfaceDescriptionModel> GetAvailableOutputs()
        {
            // Makes a temporary instance of every type the resolver returns, only to read its
            // description; each type therefore needs a public parameterless constructor.
            return MotionOutputInterfaceResolver.GetPlugins().Select(i => new MotionOutputInterfaceDescriptionModel(i,
                (Activator.CreateInstance(i) as IMotionOutputInterface).GetInterfaceDescription())).ToList();
        }

        public void SaveSettings()
        {
        }
    }
}
