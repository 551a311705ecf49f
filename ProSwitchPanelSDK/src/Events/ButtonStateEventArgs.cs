/*
 * Immutable event payload that says which button changed and whether it was pressed or released.
 */
using System;

namespace ProSwitchPanelSDK.Events
{
    public class ButtonStateEventArgs : EventArgs
    {
        public int ButtonIndex { get; }

        public bool Pressed { get; }

        public ButtonStateEventArgs(int buttonIndex, bool pressed)
        {
            ButtonIndex = buttonIndex;
            Pressed = pressed;
        }
    }
}
