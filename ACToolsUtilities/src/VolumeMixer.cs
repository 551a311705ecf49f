/*
 * Reads and changes Windows audio levels through NAudio's Core Audio wrappers. It covers
 * per-process session volume and mute on the default playback device, the master playback volume
 * and the default microphone mute. Master volume and microphone mute reads are cached in static
 * fields for about a second, so frequent polling does not reopen devices each time. VolumeUp,
 * VolumeDown and VolumeMute instead send volume commands as window messages to this process's main
 * window.
 */
using System;
using System.Diagnostics;
using NAudio.CoreAudioApi;
using System.Runtime.InteropServices;
using TaltaZa.Extensions;

namespace ACToolsUtilities
{
    public class VolumeMixer
    {
        /// <summary>
        /// Last master volume in percent; GetMasterVolume refreshes it at most once a second, and
        /// OffetMasterVolume updates it.
        /// </summary>
        static double? lastvolume;
        static DateTime lastVolumePoll;
        /// <summary>
        /// Cached microphone mute state and the time it was last read or changed.
        /// </summary>
        static bool? lastInputMuted;
        static DateTime lastInputMutedPoll;

        // P/Invoke declarations
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, uint wParam, uint lParam);

        // Constants for Windows Messages
        const uint WM_APPCOMMAND = 0x319;
        /// <summary>
        /// The command code goes in the high word of lParam, hence the shift by 16 in the senders.
        /// </summary>
        const uint APPCOMMAND_VOLUME_UP = 0x0A;
        const uint APPCOMMAND_VOLUME_DOWN = 0x09;
        const uint APPCOMMAND_VOLUME_MUTE = 0x08;

        /// <summary>
        /// Returns the session volume on a 0 to 100 scale (0.5 gives 50), or null when no session
        /// on the default playback device belongs to pid.
        /// </summary>
        public static float? GetApplicationVolume(int pid)
        {
            SimpleAudioVolume volume = GetVolumeObject(pid);
            if (volume == null)
                return null;

            return volume.Volume * 100f;
        }

        public static bool? GetApplicationMute(int pid)
        {
            SimpleAudioVolume volume = GetVolumeObject(pid);
            if (volume == null)
                return null;

            return volume.Mute;
        }

        /// <summary>
        /// level is a percentage, so 75 becomes 0.75; nothing happens when the process has no
        /// session.
        /// </summary>
        public static void SetApplicationVolume(int pid, float level)
        {
            SimpleAudioVolume volume = GetVolumeObject(pid);
            if (volume == null)
                return;

            volume.Volume = level / 100f;
        }

        public static void SetApplicationMute(int pid, bool mute)
        {
            SimpleAudioVolume volume = GetVolumeObject(pid);
            if (volume == null)
                return;

            volume.Mute = mute;
        }

        /// <summary>
        /// Returns the cached value while it is under a second old. Otherwise it reads the default
        /// console playback device and rounds to a whole percent, so a scalar of 0.456 gives 46.
        /// The poll time is set before reading, so after a failure the next read also waits a
        /// second. On failure the cache becomes 0, but this call still returns the previous cached
        /// value.
        /// </summary>
        public static double GetMasterVolume()
        {
            double currentVolume = lastvolume.GetValueOrDefault();
            if (lastvolume == null || (DateTime.UtcNow - lastVolumePoll).TotalSeconds > 1)
            {
                lastVolumePoll = DateTime.UtcNow;

                try
                {
                    using (var enumerator = new MMDeviceEnumerator())
                    {
                        using (var device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console))
                        {
                            currentVolume = Math.Round(device.AudioEndpointVolume.MasterVolumeLevelScalar * 100);
                            lastvolume = currentVolume;
                        }
                    }
                }
                catch
                {
                    lastvolume = 0;
                }
            }

            return currentVolume;
        }

        /// <summary>
        /// Adds offset in percentage points, clamped to 0 to 100, so at 95 an offset of +10 sets
        /// 100. Returns the rounded new level and refreshes the cache; any failure returns 0 and
        /// leaves the cache as it was.
        /// </summary>
        public static double OffetMasterVolume(float offset)
        {
            try
            {
                using (var enumerator = new MMDeviceEnumerator())
                {
                    using (var device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console))
                    {
                        device.AudioEndpointVolume.MasterVolumeLevelScalar = (device.AudioEndpointVolume.MasterVolumeLevelScalar * 100f + offset).Clamp(0f, 100f) / 100f;

                        double currentVolume = Math.Round(device.AudioEndpointVolume.MasterVolumeLevelScalar * 100);
                        lastvolume = currentVolume;
                        return currentVolume;
                    }
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// audioCapture stays open between calls; audioCaptureRead records that a lookup has been
        /// attempted.
        /// </summary>
        static bool audioCaptureRead = false;
        static MMDevice audioCapture = null;
        /// <summary>
        /// With change false it reports the mute state and serves the cache while it is under a
        /// second old; with change true it flips the mute and returns the new state. Each call that
        /// gets past the cache disposes and re-fetches the held capture device. Once a lookup has
        /// found no device, later calls do not look again. No device, or any error, gives false.
        /// </summary>
        public static bool ToggleInputMute(bool change = true)
        {
            try
            {
                if (!change && lastInputMuted != null && (DateTime.UtcNow - lastInputMutedPoll).TotalSeconds < 1)
                {
                    return lastInputMuted.Value;
                }

                try
                {
                    if (!audioCaptureRead || audioCapture != null)
                    {
                        audioCapture?.Dispose();
                        audioCapture = null;

                        try
                        {
                            using (var enumeratorInit = new MMDeviceEnumerator())
                            {
                                audioCapture = enumeratorInit.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Console);
                            }
                        }
                        catch (Exception)
                        { }
                        audioCaptureRead = true;
                    }

                    if (audioCapture != null)
                    {

                        var muted = audioCapture.AudioEndpointVolume.Mute;
                        if (change)
                        {
                            audioCapture.AudioEndpointVolume.Mute = !muted;
                            lastInputMuted = !muted;
                        }
                        else
                        {
                            lastInputMuted = muted;
                        }

                        return lastInputMuted.GetValueOrDefault();
                    }

                    lastInputMuted = false;
                    return false;
                }
                finally
                {
                    // Stamps the poll time on every path, including the return taken when no
                    // device is found.
                    lastInputMutedPoll = DateTime.UtcNow;
                }
            }
            catch
            {
                lastInputMuted = false;
                lastInputMutedPoll = DateTime.UtcNow;
                return false;
            }
        }

        /// <summary>
        /// Scans the sessions on the default playback device for the first one whose process id
        /// matches; errors and no match both give null.
        /// </summary>
        private static SimpleAudioVolume GetVolumeObject(int pid)
        {
            // get the default render device
            SimpleAudioVolume volume = null;

            try
            {
                var deviceEnumerator = new MMDeviceEnumerator();
                var device = deviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console);
                var sessionManager = device.AudioSessionManager;
                for (var i = 0; i < sessionManager.Sessions.Count; i++)
                {
                    var control = sessionManager.Sessions[i];
                    if (control.GetProcessID == pid)
                    {
                        volume = control.SimpleAudioVolume;
                        break;
                    }
                }
            }
            catch (Exception)
            {

            }

            return volume;
        }

        /// <summary>
        /// Sends the volume-up command to this process's own main window; VolumeDown and VolumeMute
        /// follow the same pattern with their own command codes.
        /// </summary>
        public static void VolumeUp()
        {
            Process p = Process.GetCurrentProcess();
            SendMessage(p.MainWindowHandle, WM_APPCOMMAND, 0x30292, APPCOMMAND_VOLUME_UP << 16);
            
        }

        public static void VolumeDown()
        {
            Process p = Process.GetCurrentProcess();
            SendMessage(p.MainWindowHandle, WM_APPCOMMAND, 0x30292, APPCOMMAND_VOLUME_DOWN << 16);
        }

        public static void VolumeMute()
        {
            Process p = Process.GetCurrentProcess();
            SendMessage(p.MainWindowHandle, WM_APPCOMMAND, 0x200EB0, APPCOMMAND_VOLUME_MUTE << 16);
        }
    }
}
