/*
 * Supplies named actions as pairs of a string key and a parameterless Action.
 */
using System.Collections.Generic;
using System;

namespace GameReaderCommon
{
    public interface IGameActionsProvider
    {
        IEnumerable<KeyValuePair<string, Action>> GetGameActions();
    }
}
