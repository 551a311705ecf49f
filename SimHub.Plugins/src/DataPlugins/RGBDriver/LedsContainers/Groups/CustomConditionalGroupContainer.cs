/*
 * A conditional group whose activation is decided every frame by evaluating TriggerFormula with
 * the parent profile's NCalc engine. The formula is edited through CustomConditionalGroup, and
 * setting it raises a change notification only when the new value differs.
 */
using System.Net.Http;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using NCalc;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.RGBDriver.UI.Group;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Groups
{
    /// <summary>
    /// This group enables its content while TriggerFormula evaluates true (non-zero).
    /// </summary>
    [ContainerMetadata(80, "When formula is true", "Enable content based on a custom formula", groupPath: "Custom formulas", enableAdditionnalGroupEditor: true)]
    public class CustomConditionalGroupContainer : ConditionnalGroupContainer
    {
        private ExpressionValue _triggerFormula = "";
        public ExpressionValue TriggerFormula 
        {
            get { return _triggerFormula; }
            set
            {
                if (!object.Equals(_triggerFormula, value)) {
                    _triggerFormula = value;
                    RaisePropertyChanged(nameof(TriggerFormula));
                }
            }
        }

        public override Control AdditionnalGroupEditor => new CustomConditionalGroup();

        /// <summary>
        /// 0 is the fallback handed to the engine. Any non-zero number counts as true, so 0.5 or −1
        /// activates the content while exactly 0 does not.
        /// </summary>
        protected override bool IsActive(LedsGameData data) => ParentProfile.NcalcEngine.ParseValueOrDefault(TriggerFormula, 0) != 0;
    }
}
