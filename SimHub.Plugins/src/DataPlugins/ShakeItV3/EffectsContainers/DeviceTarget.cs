using System.Collections.Generic;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    /// <summary>
    /// Device family an output manager targets. Generic stands for every target when a container
    /// names it as included.
    /// </summary>
    public enum DeviceTarget
    {
        None,
        Generic,
        Interhaptics
    }

    /// <summary>
    /// The targets an effect container applies to: the included target (Generic = all) minus the
    /// excepted ones.
    /// </summary>
    public class DeviceTargetContainer
    {
        private readonly DeviceTarget include;
        private readonly HashSet<DeviceTarget> except = new HashSet<DeviceTarget>();

        public DeviceTargetContainer(DeviceTarget include)
        {
            this.include = include;
        }

        public DeviceTargetContainer Except(DeviceTarget target)
        {
            if (target != DeviceTarget.None)
                except.Add(target);
            return this;
        }

        public bool AppliesToTarget(DeviceTarget target)
        {
            if (except.Contains(target))
                return false;
            return include == DeviceTarget.Generic || include == target;
        }
    }
}
