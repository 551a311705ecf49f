// Written for the controls editors: the members of DynamicButtonAction that the dynamic
// controls editor and the control picker call (default press type, locked press type, adding and
// removing a trigger by its input name); DynamicButtonAction lacked them.
using System.Linq;

namespace SimHub.Plugins
{
    public partial class DynamicButtonAction
    {
        /// <summary>
        /// When set, the editor offers no press type choice and new triggers take the default.
        /// </summary>
        public bool ReadonlyPressType { get; set; }

        /// <summary>
        /// An action with a start or an end runs while the input is held ("During"); one with only
        /// a press runs on each complete press, short or long.
        /// </summary>
        public PressType GetDefaultPressType()
        {
            return ActionStart != null || ActionEnd != null ? PressType.During : PressType.ShortAndLongPress;
        }

        public void AddTrigger(string trigger, PressType pressType)
        {
            Triggers.Add(new DynamicButtonActionTrigger { Trigger = trigger, PressType = pressType });
        }

        /// <summary>
        /// Removes every trigger bound to that input.
        /// </summary>
        public void RemoveTrigger(string trigger)
        {
            foreach (var item in Triggers.Where(i => i.Trigger == trigger).ToList())
                Triggers.Remove(item);
        }
    }
}
