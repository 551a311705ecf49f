/*
 * Button control contract: raises Clicked and can be enabled or disabled.
 */
using System;

namespace SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces
{
    public interface IButtonItem : IDashControl
    {
        event EventHandler Clicked;

        void SetIsEnabled(bool isEnabled);
    }
}
