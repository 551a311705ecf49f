using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.MemoryMappedFiles;
using Newtonsoft.Json;
using SimHub.BitmapDisplay.Core;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay
{
    /// <summary>
    /// A bitmap display driven by a display service (TService, one of the SimHub.BitmapDisplay services) behind a
    /// pipe proxy. On open it asks the service to connect to the screen, reads the model that the service
    /// reports (TModel, from ConnectionResult.ExtraInfos), and creates the shared memory that each frame is
    /// written to; Draw then asks the service to send that shared memory to the screen.
    /// </summary>
    public abstract class RemoteDisplayManagerBase<TService, TSettings, TModel> : BitmapDisplayBase<TSettings>
        where TService : IBitmapDisplayService
        where TSettings : BitmapDisplaySettings
    {
        private RemoteClassProxy<PipeBitmapDisplayServer, IBitmapDisplayService, PipeBitmapDisplayClient<TService>> proxy;
        private MemoryMappedFile mmf;
        private MemoryMappedViewAccessor accessor;
        private unsafe byte* pointer;
        private int bufferSize;
        private BitmapTouchPoint[] touchPoints;

        protected RemoteDisplayManagerBase(int displayWidth, int displayHeight, string displayTypeName, TSettings settings, int touchDebounce = 300, int framerateLimit = 60)
            : base(displayWidth, displayHeight, displayTypeName, settings, touchDebounce, framerateLimit)
        {
        }

        /// <summary>The model the connected service reported; default until a screen is connected.</summary>
        public TModel CurrentModel { get; private set; }

        /// <summary>Name of the shared memory that holds the frame, as given to the service in each DrawRequest.</summary>
        protected string MMFName { get; private set; }

        protected IBitmapDisplayService Service => proxy?.Service;

        /// <summary>True to run the display service in its own process (a crash of the screen's driver then spares the program).</summary>
        public bool UseExternalProcess { get; set; }

        /// <summary>True when the screen reports touches only when asked (PollTouch each frame).</summary>
        protected virtual bool PollTouch => false;

        /// <summary>True to tell the service that nothing is shown (idle) instead of leaving the last frame.</summary>
        public virtual bool SendNoPicture => false;

        public abstract int GetBufferSize(TModel displayinfo);

        /// <summary>True to resend each frame even when nothing changed, as the connected screen's model asks.</summary>
        public virtual bool ForceRender(TModel CurrentModel) => false;

        public override bool ForceRender() => ForceRender(CurrentModel);

        protected abstract Size GetCurrentSize(TModel CurrentModel);

        protected virtual string GetHardwareFamilyId() => null;

        public virtual Dictionary<string, object> GetExtraConnectionRequestParameters() => new Dictionary<string, object>();

        protected override unsafe void OpenDisplay()
        {
            CloseDisplay();
            try
            {
                proxy = new RemoteClassProxy<PipeBitmapDisplayServer, IBitmapDisplayService, PipeBitmapDisplayClient<TService>>(UseExternalProcess, false);
                Service.TouchPointsChange += points => touchPoints = points;
                Service.LoggingMessage += message => Logging.Current.Info(DisplayTypeName + " : " + message);

                var result = Service.ConnectToScreen(new ConnectRequest
                {
                    screenId = Settings.AttachToSpecificId ? Settings.RequestedId : null,
                    HardwareFamilyId = GetHardwareFamilyId(),
                    EnableTouch = Settings.EnableTouch,
                    ExtraParamameters = GetExtraConnectionRequestParameters() ?? new Dictionary<string, object>(),
                });
                foreach (var id in result.DiscoveredIds ?? new List<string>())
                {
                    DeviceLister(Settings.SubFamilyId).AddKnownDevice(id);
                }
                if (!result.Connected)
                {
                    CloseDisplay();
                    return;
                }

                CurrentModel = string.IsNullOrWhiteSpace(result.ExtraInfos) ? default : JsonConvert.DeserializeObject<TModel>(result.ExtraInfos);
                // Services that report no model give their size in the connection result.
                var size = CurrentModel != null ? GetCurrentSize(CurrentModel) : new Size(result.DisplayWidth, result.DisplayHeight);
                if (size.Width > 0 && size.Height > 0)
                {
                    SetDisplayWidth(size.Width);
                    SetDisplayHeight(size.Height);
                }
                bufferSize = CurrentModel != null ? GetBufferSize(CurrentModel) : DisplayWidth * DisplayHeight * 4;

                MMFName = "SimHubBitmapDisplay" + Guid.NewGuid().ToString("N");
                mmf = MemoryMappedFile.CreateNew(MMFName, bufferSize);
                accessor = mmf.CreateViewAccessor(0, bufferSize, MemoryMappedFileAccess.ReadWrite);
                byte* p = null;
                accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
                pointer = p + accessor.PointerOffset;

                ConnectedId = result.DisplayId;
                ModelName = result.ModelName;
            }
            catch (Exception ex)
            {
                Logging.Current.Error(DisplayTypeName + " : could not open the display", ex);
                CloseDisplay();
            }
        }

        protected override unsafe bool IsLCDOpen()
        {
            if (proxy == null || pointer == null)
                return false;
            try
            {
                return Service.IsOpen();
            }
            catch
            {
                return false;
            }
        }

        protected override unsafe void CloseDisplay()
        {
            try
            {
                Service?.CloseDisplay();
            }
            catch
            {
            }
            proxy?.Dispose();
            proxy = null;
            if (pointer != null)
                accessor?.SafeMemoryMappedViewHandle.ReleasePointer();
            pointer = null;
            accessor?.Dispose();
            accessor = null;
            mmf?.Dispose();
            mmf = null;
            MMFName = null;
            touchPoints = null;
            CurrentModel = default;
            ConnectedId = null;
            ModelName = null;
        }

        protected override void ClearScreen() => Service?.ClearScreen();

        protected override void SetBrightness(int brightness) => Service?.SetBrightness(brightness);

        protected override void SendLeds(Color[] colors, bool force = false) => Service?.SendLeds(colors);

        protected override void NoPicture()
        {
            if (SendNoPicture)
                Service?.NoPicture();
        }

        protected override BitmapTouchPoint[] GetTouchPoints()
        {
            if (PollTouch)
                Service?.PollTouch();
            return touchPoints;
        }

        /// <summary>Start of the frame's shared memory, for writers that fill it themselves (rotations).</summary>
        protected unsafe IntPtr GetMMFPointer() => (IntPtr)pointer;

        /// <summary>Copies a frame into the shared memory, at most its size.</summary>
        protected unsafe void SetMMFContent(IntPtr source, int length)
        {
            if (pointer == null)
                return;
            Buffer.MemoryCopy((void*)source, pointer, bufferSize, Math.Min(length, bufferSize));
        }

        protected unsafe void SetMMFContent(byte[] source, int length)
        {
            fixed (byte* p = source)
                SetMMFContent((IntPtr)p, length);
        }

        /// <summary>Asks the service to send the frame now in the shared memory to the screen.</summary>
        protected bool Draw() => MMFName != null && Service.Draw(new DrawRequest { MMFName = MMFName });
    }
}
