/*
 * Defines a status LED effect that is active while a game is running and the reported gear matches
 * the one gear string held in Gear. It is shown in a single color. The gear is picked from the
 * fixed AvailableGears list in a dedicated editor control.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriver.UI.Containers;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Base;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Status
{
    [ContainerMetadata(ContainerMetadata.ContainerGroup.Status,
        "Current gear",
        "Generates a static effect depending of the current gear",
        "Status leds", false, true)]
    public class GearContainer : StaticColorContainerBase, ILed_LedCount,
        ILed_SingleColor
    {
        #region Public properties

        public string Gear
        {
            get { return gear; }
            set
            {
                // Skips the change notification when the value is unchanged. The static
                // string.Equals is ordinal and accepts null on either side.
                if (string.Equals(gear, value))
                {
                    return;
                }

                gear = value;
                OnProfilerPropertyChanged(nameof(Gear));
            }
        }

        /// <summary>
        /// Kept out of JSON because it is a fixed list built on each read, not a setting.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<string> AvailableGears
        {
            get
            {
                // R2 matches game data reported as "-2" once IsActiveBase has rewritten it.
                yield return "R2";
                yield return "R";
                yield return "N";
                yield return "1";
                yield return "2";
                yield return "3";
                yield return "4";
                yield return "5";
                yield return "6";
                yield return "7";
                yield return "8";
                yield return "9";
                yield return "10";
                yield return "11";
                yield return "12";
                yield return "13";
            }
        }

        #endregion
        #region Private fields

        /// <summary>
        /// Starts at neutral until another gear is chosen.
        /// </summary>
        private string gear = "N";

        #endregion
        #region Protected methods

        /// <inheritdoc />
        protected override bool IsActiveBase(LedsGameData data)
        {
            if (data.GameRunning)
            {
                // Second reverse arrives as "-2" and is rewritten to "R2" to match the list, so
                // "-2" becomes "R2" while "3" stays "3". A null game gear yields null, which
                // matches only if Gear itself was set to null.
                return data.Gear?.Replace("-2", "R2") == Gear;
            }

            return false;
        }

        /// <inheritdoc />
        public override void LoadDefaultSettings()
        {
            Color = Color.Red;
        }

        /// <summary>
        /// Returns a new editor instance on each call.
        /// </summary>
        protected override UserControl GetEditControl()
        {
            return new GearContainerEditor();
        }

        #endregion
    }
}
