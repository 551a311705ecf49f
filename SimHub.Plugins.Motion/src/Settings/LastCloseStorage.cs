/*
 * Remembers when the motion plugin interface was last closed. The value is read lazily once from a
 * JSON file and written back only when it changes.
 */
using System;
using TaltaZa;

namespace Simhub.Plugins.Motion.Settings
{
    public class LastCloseStorage
    {
        private DateTime? lastClose;

        public DateTime LastClose
        {
            get
            {
                if (!lastClose.HasValue)
                {
                    // If the read throws, the value becomes MinValue below, and the file is not
                    // read again.
                    try
                    {
                        lastClose = JsonExtensions.FromJsonFile<DateTime>("PluginsData\\Common\\MotionPlugin.LastInterfaceClose.json");
                        lastClose = lastClose ?? DateTime.MinValue;
                    }
                    catch
                    {
                        // NO LOG because it can be expected if the property is read before the first close.    
                    }
                }

                lastClose = lastClose ?? DateTime.MinValue;
                return lastClose.GetValueOrDefault(DateTime.MinValue);
            }
            set
            {
                // Writing happens only on a change. An unread value compares as MinValue, so
                // setting MinValue writes nothing.
                if (value != lastClose.GetValueOrDefault())
                {
                    lastClose = value;
                    JsonExtensions.ToJsonFile(lastClose, "PluginsData\\Common\\MotionPlugin.LastInterfaceClose.json", false);
                }
            }
        }
    }
}
