/*
 * Shared base for screen navigation buttons: it gives them one category, no controlled properties,
 * empty defaults and updates, and forwards each click to DoAction with the target item cast to a
 * dash binding.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System;
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Buttons
{
    internal abstract class ScreenBehaviorBase<TSettings> : ButtonBehaviorBase<TSettings> where TSettings : ISettingsBase, new()
    {
        public override string GetBehaviorCategory()
        {
            return "Screen navigation";
        }

        public override IEnumerable<string> GetControlledProperties()
        {
            yield break;
        }

        public override void SetDesignerDefaults()
        {
            
        }

        public override void Update(GameData data)
        {
            
        }

        protected override void ButtonBehaviorBase_Clicked(object sender, EventArgs e)
        {
            // Targets that are not dash item bindings are ignored, so clicks reach DoAction only
            // for such a binding.
            if (TargetItem is GDashItemBindingBase gdashBinding) {
                DoAction(gdashBinding);
            }
        }

        public abstract void DoAction(GDashItemBindingBase bib);
    }
}
