/*
 * Hands out Blinker objects shared by every BlinkCache, one per name and duration pair. Each cache
 * also keeps the first Blink value it reads for each blinker, so later reads through that cache
 * return the same state.
 */
using System.Collections.Generic;
using ACToolsUtilities.UI;

namespace SimHub.Plugins.OutputPlugins.Dash;

internal class BlinkCache
{
    static Dictionary<string, Blinker> blinkers = [];
    Dictionary<object, bool> cache = [];

    public bool GetState(Blinker blinker)
    {
        if (!this.cache.ContainsKey(blinker))
        {
            this.cache.Add(blinker, blinker.Blink);
        }

        return this.cache[blinker];
    }

    public Blinker GetBlinker(string name, int duration)
    {
        // A name of "a" with duration 500 gives the key "a|500", so the same name with another
        // duration gets its own Blinker.
        var key = name + "|" + duration;
        if (!blinkers.TryGetValue(key, out var result))
        {
            result = new Blinker { BlinkTime = duration };
            blinkers[key] = result;
        }

        return result;
    }
}
