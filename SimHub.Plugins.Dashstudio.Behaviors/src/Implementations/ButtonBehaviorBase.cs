/*
 * Base for behaviors attached to button controls: Initialize lets the base class store the target
 * and then subscribes the subclass's click handler, and Dispose removes that same handler from the
 * stored target.
 */
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;
using System;

namespace SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations
{
    public abstract class ButtonBehaviorBase<TSettings>
        : DashControlBehavior<IButtonItem, TSettings>
        where TSettings : ISettingsBase, new()
    {
        protected abstract void ButtonBehaviorBase_Clicked(object sender, EventArgs e);

        public override void Initialize(IDashControl control)
        {
            base.Initialize(control);
            (control as IButtonItem).Clicked += ButtonBehaviorBase_Clicked;
        }

        public override void Dispose()
        {
            // Skipped when Initialize never stored a target.
            if (TargetItem is not null)
            {
                TargetItem.Clicked -= ButtonBehaviorBase_Clicked;
            }
        }
    }
}
