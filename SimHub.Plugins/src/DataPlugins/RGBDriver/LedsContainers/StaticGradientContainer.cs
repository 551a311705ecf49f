/*
 * Paints a fixed run of LEDs with a static colour gradient from a start colour to an end colour,
 * with an option to reverse its direction. Each property setter skips unchanged values and
 * otherwise calls NotifyAndRefresh with the property's name. SetResultBase builds the gradient on
 * every call and writes one colour per LED into the supplied result. The container never depends
 * on game data to be active.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Utilities;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.LedBehaviourEditors;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers
{
    [ContainerMetadata(100, "Static gradient effect", "Generates a static gradient light effect", "Effects" , false, true)]
    public sealed class StaticGradientContainer : LedsContainerBase, ILed_LedCount, ILed_Gradient, ILed_RightToLeft
    {
        private readonly GradientHelper gradientHelper = new GradientHelper();
        /// <summary>
        /// Defaults are eight LEDs running from blue to red, left to right.
        /// </summary>
        private int ledCount = 8;
        private Color startColor = Color.Blue;
        private Color endColor = Color.Red;
        private bool rightToLeft;

        public StaticGradientContainer()
        {

        }

        public int LedCount
        {
            get => ledCount;
            set
            {
                // Returning early on an equal value avoids a notification and refresh when nothing
                // changed.
                if (ledCount == value)
                    return;
                ledCount = value;
                NotifyAndRefresh(LedPropertyNames.LedCount);
            }
        }

        public Color StartColor
        {
            get => startColor;
            set
            {
                if (startColor == value)
                    return;
                startColor = value;
                NotifyAndRefresh(LedPropertyNames.StartColor);
            }
        }

        public Color EndColor
        {
            get => endColor;
            set
            {
                if (endColor == value)
                    return;
                endColor = value;
                NotifyAndRefresh(LedPropertyNames.EndColor);
            }
        }

        public bool RightToLeft
        {
            get => rightToLeft;
            set
            {
                if (rightToLeft == value)
                    return;
                rightToLeft = value;
                NotifyAndRefresh(LedPropertyNames.RightToLeft);
            }
        }

        /// <summary>
        /// This is fixed at false; the setter never stores a value and only notifies when given
        /// true.
        /// </summary>
        public bool GradientOnAll
        {
            get => false;
            set
            {
                if (GradientOnAll == value)
                    return;
                NotifyAndRefresh(LedPropertyNames.GradientOnAll);
            }
        }

        /// <summary>
        /// This is fixed at true; the setter only notifies when given false.
        /// </summary>
        public bool FillAllLeds
        {
            get => true;
            set
            {
                if (FillAllLeds == value)
                    return;
                NotifyAndRefresh(LedPropertyNames.FillAllLeds);
            }
        }

        public bool UseLedDimming
        {
            get => false;
            set
            {
                if (UseLedDimming == value)
                    return;
                NotifyAndRefresh(LedPropertyNames.UseLedDimming);
            }
        }

        /// <summary>
        /// There is nothing to reset here; the field initializers supply the defaults.
        /// </summary>
        public override void LoadDefaultSettings()
        {
        }

        public override IEnumerable<ControlContainer> ColorBehaviourEditors
        {
            get
            {
                // With a restricted colour set, only one editor is offered, and it is bound to
                // StartColor; EndColor gets no editor.
                if (IsRestrictedColorSet)
                    yield return ControlContainer( LedColorEditorRGB.For<ILed_Gradient>("Color", this, IsRestrictedColorSet, x => x.StartColor ) );
                else
                {
                    yield return ControlContainer( LedColorEditorRGB.For<ILed_Gradient>("Start color", this, IsRestrictedColorSet, x => x.StartColor) );
                    yield return ControlContainer( LedColorEditorRGB.For<ILed_Gradient>("End color", this, IsRestrictedColorSet, x => x.EndColor ) );
                }
            }
        }

        public override LedResult SetResultBase(LedsGameData data, LedResult result,List<Profile> includedFrom)
        {
            // Zero or a negative count leaves the incoming result untouched.
            if (LedCount <= 0)
                return result;

            // Generate gradient colors
            var gradientColors = gradientHelper.GetGradient(StartColor, EndColor, LedCount);
                
            for (var i = 0; i < LedCount; i++)
            {
                // Reversal changes only the destination slot; for example, with 4 LEDs and
                // RightToLeft set, gradient colour 0 lands in zone 3 and colour 3 lands in zone 0.
                var zoneIndex = RightToLeft ? (LedCount - i - 1) : i;
                // The value 1.0 is passed with HSLPreference when each gradient entry is turned
                // into a colour.
                result[zoneIndex] = gradientColors[i].GetColor(1.0, HSLPreference);
            }

            return result;
        }

        protected override UserControl GetEditControl()
        {
            // Null is returned, so no custom edit control is supplied.
            return null;
        }

        protected override bool IsActive(LedsGameData data)
        {
            // Returning true keeps the gradient shown regardless of the game data.
            return true;
        }
    }
}
