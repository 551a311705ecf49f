/*
 * Holds the gear indicator options: redline blinking and a brightness preset. It raises
 * PropertyChanged so bound UI updates. The obsolete Brightness property reads and writes the
 * preset's value, and only the event field is marked NonSerialized.
 */
using LanleLio;
using NCalc.Domain;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.UI;
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Windows.Media.Media3D;
using TaltaZa;
using TaltaZa.Serial;
using static System.Windows.Forms.AxHost;
using SimHub.Plugins.BrightnessControl;

namespace SimHub.Plugins.OutputPlugins.CommonDevices
{
    public class GIMaxSettings : INotifyPropertyChanged
    {
        #region Settings content

        private bool blinkOnRedline;
        /// <summary>
        /// Read by GIMaxDevice on each update to decide whether the gear flashes at the redline.
        /// </summary>
        public bool BlinkOnRedline { get => blinkOnRedline; set => this.SetValueAndEvent(ref blinkOnRedline, value); }

        /// <summary>
        /// Reads and writes BrightnessPreset.Brightness. Setting the same value again does nothing,
        /// and a different value raises a change notification named Brightness.
        /// </summary>
        [Obsolete]
        public int Brightness
        {
            get
            {
                return BrightnessPreset.Brightness;
            }
            set
            {
                if (Brightness == value)
                {
                    return;
                }
                BrightnessPreset.Brightness = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Get-only and created once with the arguments 5, 5 and null, so it is never replaced and
        /// only its contents change.
        /// </summary>
        public IntBrightnessPreset BrightnessPreset { get; } = new IntBrightnessPreset(5, 5, null);
        #endregion

        /// <summary>
        /// Keeps the event's backing field out of binary serialization so subscribers are not
        /// serialized with the settings.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this with no
        /// argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
