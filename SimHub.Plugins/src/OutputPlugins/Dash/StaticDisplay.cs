/*
 * Pairs a display with an end time and a duration.
 */
using System;

namespace SimHub.Plugins.OutputPlugins.Dash
{
    public class StaticDisplay<T>
    {
        public DateTime DateEnd { get; set; }
        public double Duration { get; set; }

        public T Display { get; set; }
    }
}
