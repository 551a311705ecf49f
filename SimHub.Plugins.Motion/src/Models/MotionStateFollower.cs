/*
 * State processor whose every axis is driven by the base SignalFollower type.
 */
using SimHub.Plugins.Motion.Contracts;
using System.Collections.Concurrent;

namespace SimHub.Plugins.Motion.Models
{
    public class MotionStateFollower : MotionStateProcessor<SignalFollower>
    {
        public MotionStateFollower()
        {
        }
    }
}
