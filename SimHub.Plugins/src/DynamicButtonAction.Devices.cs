using System;

namespace SimHub.Plugins
{
    public partial class DynamicButtonAction
    {
        /// <summary>
        /// An input action whose start is given later (SetActionStartDelegate), once its owner is initialised.
        /// </summary>
        public DynamicButtonAction(string actionName, PressType pressType)
            : this(actionName, null)
        {
            PressType = pressType;
        }

        public void SetActionStartDelegate(Action<PluginManager, string> actionStart)
        {
            ActionStart = actionStart;
        }
    }
}
