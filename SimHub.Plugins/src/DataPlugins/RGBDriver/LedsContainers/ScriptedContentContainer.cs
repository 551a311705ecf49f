/*
 * Lights a block of LedCount LEDs with colours returned by a JavaScript expression that the owning
 * profile's engine evaluates on every frame. The effect is always active, so the script runs
 * whenever the effect and its parent are enabled. SetResultBase clears the block to transparent,
 * then copies the script's colours in order and stops at the end of the array or at LedCount,
 * whichever comes first. The editor is supplied through ColorBehaviourEditors and spans two
 * columns.
 */
using System.Collections.Generic;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Base;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using System.Drawing;
using SimHub.Plugins.DataPlugins.RGBDriver.UI;
using System.Windows.Controls;
using System;
using Newtonsoft.Json;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers
{
    [ContainerMetadata(99, "Scripted content", "Javascript LEDs content generator", "Special", false, true)]
    public class ScriptedContentContainer : LedsContainerBase, ILed_LedCount
    {
        /// <summary>
        /// The default script returns eight entries, which matches the default LedCount of 8 so a
        /// new effect fills its whole block.
        /// </summary>
        private ExpressionValue _contentFormula = new ExpressionValue
        {
            UseJavascript = true,
            ForceJavascript = true,
            Expression = "return ['#FFFFFFFF','#FFFFFFFF','#FFFFFFFF','#FFFFFFFF','#FFFFFFFF','#FFFFFFFF','#FFFFFFFF','#FFFFFFFF']"
        };
        private int _ledCount = 8;

        public ExpressionValue ContentFormula
        {
            get => _contentFormula;
            set
            {
                // An equal expression object raises no change notice.
                if (Equals(_contentFormula, value))
                {
                    return;
                }
                _contentFormula = value;
                NotifyPropertyChanged(nameof(ContentFormula));
            }
        }

        public int LedCount {
            get => _ledCount;
            // Changing LedCount leaves the script as it is; the loop in SetResultBase clips or
            // pads against whatever count is set.
            set { if (_ledCount == value) return; _ledCount = value; NotifyPropertyChanged(nameof (LedCount)); }
        }

        [JsonIgnore]
        public override int ColorEditorColumnSpan => 2;
        

        public override IEnumerable<ControlContainer> ColorBehaviourEditors
        {
            get
            {
                // A new editor is created each time the list is enumerated, and each one is bound
                // to this container.
                yield return new ControlContainer(new ScriptedContentContainerEditor() {Container = this});
            }
        }

        /// <summary>
        /// Always active; the script alone decides what shows, transparent LEDs included.
        /// </summary>
        protected override bool IsActive(LedsGameData data)
        {
            return true;
        }

        public override void LoadDefaultSettings()
        {
        }

        public override LedResult SetResultBase(LedsGameData data, LedResult result, List<Profile> includedFrom)
        {
            // An empty colour array is the fallback, which leaves every LED transparent.
            var content = ParentProfile.NcalcEngine.ParseValueOrDefault(ContentFormula, new Color[]{}, null);
            // Fill first so LEDs beyond the script's list stay transparent instead of keeping
            // earlier colours.
            result.Fill(LedCount, Color.Transparent);
            // Extra script colours past LedCount are ignored; a shorter list lights only the first
            // LEDs.
            for (var index = 0; index < content.Length && index < LedCount; index++)
            {
                // Indices count from the result's Position, so script entry 0 lands on LED
                // StartPosition.
                result[index] = content[index];
            }
            return result;
        }

        protected override UserControl GetEditControl()
        {
            return null;
        }
    }
}
