using System;
using System.Collections.Generic;
using System.Linq;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio
{
    /// <summary>
    /// A sound card the bass shakers can play on, as the add/transfer dialog lists it: a WASAPI
    /// render endpoint (its id holds the driver GUID FMOD matches) or an ASIO driver ("ASIO:" id).
    /// </summary>
    public class AudioOutput
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool IsAsio { get; set; }

        /// <summary>
        /// True when a channel settings of the manager already plays on this card.
        /// </summary>
        public bool IsInUse { get; set; }

        public override string ToString() => Name;

        /// <summary>
        /// The sound cards present now; a failing enumeration (no audio service, no ASIO) gives
        /// none of its kind.
        /// </summary>
        public static List<AudioOutput> GetAll()
        {
            var res = new List<AudioOutput>();
            try
            {
                using (var enumerator = new MMDeviceEnumerator())
                {
                    foreach (var device in enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active))
                        res.Add(new AudioOutput { Id = device.ID, Name = device.FriendlyName });
                }
            }
            catch (Exception ex)
            {
                Logging.Current.Error("Unable to list sound outputs : " + ex.Message);
            }

            try
            {
                res.AddRange(AsioOut.GetDriverNames().Select(n => new AudioOutput { Id = "ASIO:" + n, Name = n, IsAsio = true }));
            }
            catch (Exception ex)
            {
                Logging.Current.Error("Unable to list ASIO drivers : " + ex.Message);
            }

            return res;
        }
    }
}
