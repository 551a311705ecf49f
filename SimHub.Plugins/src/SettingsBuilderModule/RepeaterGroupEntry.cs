/*
 * A GroupEntry subtype created for each generated copy of a repeater's template. It adds no
 * members of its own.
 */
using Newtonsoft.Json;

namespace SimHub.Plugins.SettingsBuilderModule
{
    public class RepeaterGroupEntry : GroupEntry
    {
        public RepeaterGroupEntry()
        {
        }

    }
}
