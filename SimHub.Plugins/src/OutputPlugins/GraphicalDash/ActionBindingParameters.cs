/*
 * Exposes a fixed set of named button actions that, when fired, raise one ActionTriggered event
 * carrying the matching DashActions value, so a dash host can react to screen navigation and four
 * generic actions. Each action is built once in the constructor and captures this, so handlers
 * subscribed later still receive presses. GetDynamicActions yields them in a fixed order, and the
 * derived class appends two dash-cycling actions that raise their own parameterless events.
 */
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class ActionBindingParameters
    {

        public ActionBindingParameters()
        {
            // Each lambda ignores both callback arguments; with no subscriber, the
            // null-conditional invoke turns a press into a no-op.
            ActionNextScreen = new DynamicButtonAction("NextScreen", (p, s) => { this.ActionTriggered?.Invoke(this, DashActions.NextScreen); });
            ActionPreviousScreen = new DynamicButtonAction("PreviousScreen", (p, s) => { this.ActionTriggered?.Invoke(this, DashActions.PreviousScreen); });
            ActionFirstScreen = new DynamicButtonAction("FirstScreen", (p, s) => { this.ActionTriggered?.Invoke(this, DashActions.FirstScreen); });
            ActionActionA = new DynamicButtonAction("ActionA", (p, s) => { this.ActionTriggered?.Invoke(this, DashActions.ActionA); });
            ActionActionB = new DynamicButtonAction("ActionB", (p, s) => { this.ActionTriggered?.Invoke(this, DashActions.ActionB); });
            ActionActionC = new DynamicButtonAction("ActionC", (p, s) => { this.ActionTriggered?.Invoke(this, DashActions.ActionC); });
            ActionActionD = new DynamicButtonAction("ActionD", (p, s) => { this.ActionTriggered?.Invoke(this, DashActions.ActionD); });
        }

        public event EventHandler<DashActions> ActionTriggered;
        public DynamicButtonAction ActionActionA { get; }
        public DynamicButtonAction ActionActionB { get; }
        public DynamicButtonAction ActionActionC { get; }
        public DynamicButtonAction ActionActionD { get; }
        public DynamicButtonAction ActionFirstScreen { get; }
        public DynamicButtonAction ActionNextScreen { get; }
        public DynamicButtonAction ActionPreviousScreen { get; }
        /// <summary>
        /// Lazily yields the seven base actions in this order; every enumeration returns the same
        /// instances created in the constructor, and subclasses may extend the sequence.
        /// </summary>
        public virtual IEnumerable<DynamicButtonAction> GetDynamicActions()
        {
            yield return ActionNextScreen;
            yield return ActionPreviousScreen;
            yield return ActionFirstScreen;
            yield return ActionActionA;
            yield return ActionActionB;
            yield return ActionActionC;
            yield return ActionActionD;
        }

    }


    public class IntegralActionBindingParameters : ActionBindingParameters
    {
        public event EventHandler NextDashTriggered;
        public event EventHandler PreviousDashTriggered;

        public IntegralActionBindingParameters() : base()
        {
            // The base constructor runs first, so all seven base actions already exist before
            // these two are created.
            ActionCycleNextDash = new DynamicButtonAction("CycleNextDash", (p, s) => { this.NextDashTriggered?.Invoke(this, EventArgs.Empty); });
            ActionCyclePreviousDash = new DynamicButtonAction("CyclePreviousDash", (p, s) => { this.PreviousDashTriggered?.Invoke(this, EventArgs.Empty); });
        }

        /// <summary>
        /// Base actions come first, then the two cycling actions, giving nine in total.
        /// </summary>
        public override IEnumerable<DynamicButtonAction> GetDynamicActions()
        {
            foreach (var baseActions in base.GetDynamicActions())
            {
                yield return baseActions;
            }

            yield return ActionCycleNextDash;
            yield return ActionCyclePreviousDash;

        }

        public DynamicButtonAction ActionCycleNextDash { get; }
        public DynamicButtonAction ActionCyclePreviousDash { get; }


    }
}
