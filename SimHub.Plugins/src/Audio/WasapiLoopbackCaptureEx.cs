using NAudio.CoreAudioApi;

using System;

namespace SimHub.Plugins.Audio
{
    /// <summary>
    /// Audio Capture using Wasapi
    /// See http://msdn.microsoft.com/en-us/library/dd370800.aspx
    /// </summary>
    public class WasapiLoopbackCaptureEx : WasapiCapture
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WasapiLoopbackCaptureEx"/> class.
        /// Uses the default audio device.
        /// The default audio device is determined by <see cref="GetDefaultLoopbackCaptureDevice" />.
        /// </summary>
        /// <param name="latency">The requested latency expressed as 100 nano second units.</param>
        public WasapiLoopbackCaptureEx(int latency) : this(GetDefaultLoopbackCaptureDevice(), latency)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WasapiLoopbackCaptureEx"/> class.
        /// </summary>
        /// <param name="captureDevice">The capture device to capture loopback from.</param>
        /// <param name="latency">The requested latency expressed as 100 nano second units.</param>
        public WasapiLoopbackCaptureEx(MMDevice captureDevice, int latency) : base(captureDevice, true, latency)
        {
        }

        /// <summary>
        /// The default audio device to use when no device is explicitly specified.
        /// </summary>
        public static MMDevice GetDefaultLoopbackCaptureDevice()
        {
            // Loopback records what a render endpoint plays, so the default output device is
            // chosen, not a microphone.
            MMDeviceEnumerator devices = new MMDeviceEnumerator();
            return devices.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console);
        }

        /// <summary>
        /// The Loopback flag makes the audio client capture the render stream; the base flags are
        /// kept alongside it.
        /// </summary>
        protected override AudioClientStreamFlags GetAudioClientStreamFlags()
        {
            return AudioClientStreamFlags.Loopback | base.GetAudioClientStreamFlags();
        }
    }
}
