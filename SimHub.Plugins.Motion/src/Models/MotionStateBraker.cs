/*
 * State processor whose every axis is driven by a SignalBraker instead of a plain follower.
 */
using SimHub.Plugins.Motion.Contracts;
using System.Collections.Concurrent;

namespace SimHub.Plugins.Motion.Models
{
    public class MotionStateBraker : MotionStateProcessor<SignalBraker>
    {
        public MotionStateBraker()
        {
        }
    }
}
