/*
 * Toggle contract with enable, disable, a status query and a change event.
 */
using System;

namespace GameReaderCommon
{
    public interface IManualStartGame
    {
        void Enable();

        void Disable();

        bool GetEnabledStatus();

        event EventHandler EnabledStatusChanged;
    }
}
