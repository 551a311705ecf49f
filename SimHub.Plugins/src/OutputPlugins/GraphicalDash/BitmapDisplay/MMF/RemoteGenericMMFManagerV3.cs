/*
 * Uses the same shared-memory display flow as the V2 manager. In addition, the hardware family
 * comes from the settings' SubFamilyId, and the LED count is sent with each connection request.
 * Also defines ConnectionNotifier, a singleton created lazily. It waits on a named global event on
 * a background thread and raises ConnectionRequested each time the event is set. Both MMF managers
 * subscribe to it so they can retry their connection without delay.
 */
using GameReaderCommon;
using KdTreeLib;
using Newtonsoft.Json;
using SimHub.BitmapDisplay.MMF;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.Simagic;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using SimHub.Plugins.OutputPlugins.GraphicalDash.MMF;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using static SimHub.Plugins.Music;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF
{
    public class RemoteGenericMMFManagerV3 : RemoteDisplayManagerBase<GenericMMFServiceV3,
            GenericMMFSettingsV3,
            GenericMMFServiceV3Info>
    {
        public RemoteGenericMMFManagerV3(GenericMMFSettingsV3 settings)
            : base(800, 480, "MMFV3", settings, 300, 60)
        {
            System.Windows.WeakEventManager<ConnectionNotifier, EventArgs>.AddHandler(ConnectionNotifier.GetInstance(), "ConnectionRequested", ConnectionRequested);
        }

        /// <summary>
        /// The settings' SubFamilyId is returned in place of a fixed family id, so one manager
        /// class serves several hardware sub-families.
        /// </summary>
        protected override string GetHardwareFamilyId()
        {
            return Settings.SubFamilyId;
        }
        public override Dictionary<string, object> GetExtraConnectionRequestParameters()
        {
            // The user's HardwareLEDs value is sent as LEDsCount with each connection request.
            return new Dictionary<string, object>() { { "LEDsCount", (Settings as GenericMMFSettingsV3).HardwareLEDs } };
        }
        private void ConnectionRequested(object sender, EventArgs e)
        {
            ResetConnectionAttempt();
        }

        protected override bool PollTouch => true;

        public override int GetBufferSize(GenericMMFServiceV3Info displayinfo)
        {
            return displayinfo.RenderWidth * displayinfo.RenderHeight * 4;
        }

        protected override Size GetCurrentSize(GenericMMFServiceV3Info CurrentModel)
        {
            return new Size(CurrentModel.RenderWidth, CurrentModel.RenderHeight);
        }

        public override TouchMode? ForcedTouchMode
        {
            get
            {
                switch (CurrentModel.TouchMode)
                {
                    case TouchModes.Simplified: return TouchMode.Simplified;
                    case TouchModes.Regular: return TouchMode.Regular;
                    default: return null;
                }
            }
        }

        public override bool EnableTouchTraces => CurrentModel.TouchTraces;

        protected override void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay)
        {
            GenericMMFBitmapSender.SendBitmapToMMF(bmp, width, height, flipDisplay, GetMMFPointer(), SetMMFContent);
            Draw();
        }

    }
    /// <summary>
    /// Turns each set of the global named event into one ConnectionRequested event inside this
    /// process.
    /// </summary>
    public class ConnectionNotifier
    {
        public static readonly string Identifier = @"Global\SHMMFNotification";
        static EventWaitHandle GlobalHandle;
        public static ConnectionNotifier Instance;
        public event EventHandler ConnectionRequested;
        private ConnectionNotifier()
        {
            // If the named handle cannot be opened or created, the exception is swallowed and no
            // thread starts, so ConnectionRequested is never raised.
            try
            {
                // With AutoReset, each Set releases one WaitOne and then rearms. As a result, each
                // signal gives one loop pass and one event.
                GlobalHandle = new EventWaitHandle(false, EventResetMode.AutoReset, Identifier, out var created);

                Thread t = new Thread(new ThreadStart(() =>
                {
                    while (true)
                    {
                        GlobalHandle.WaitOne();
                        // The event is raised on this background thread, so subscribers run there
                        // and not on the UI thread.
                        ConnectionRequested?.Invoke(this, EventArgs.Empty);
                    }
                }));
                // Making it a background thread keeps the endless wait loop from holding the
                // process open at exit.
                t.IsBackground = true;
                t.Start();
            }
            catch(Exception)
            {

            }

        }
        /// <summary>
        /// The first call builds the notifier and starts its waiting thread; later calls return the
        /// stored instance.
        /// </summary>
        public static ConnectionNotifier GetInstance()
        {
            return Instance ?? (Instance = new ConnectionNotifier());
        }
    }

}
