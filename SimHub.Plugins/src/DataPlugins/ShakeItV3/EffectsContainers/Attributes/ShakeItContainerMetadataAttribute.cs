/*
 * Marks an effects container class with display and targeting metadata: name, description, group,
 * order, output mode, hidden flag and the device targets it applies to. The internal helpers build
 * translatable strings for the name, description and group. Name and description keys come from
 * the class name, the group key comes from the group text, and each key is paired with the
 * attribute's literal text.
 */
using System;
using WelraLix;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes
{
    public class ShakeItContainerMetadataAttribute : Attribute
    {
        public ShakeItContainerMetadataAttribute(
            int order,
            string name,
            string description,
            string grouping,
            OutputMode outputMode = OutputMode.Any,
            bool isVisualizerEffect = false,
            DeviceTarget audioOutputType = DeviceTarget.Generic, DeviceTarget interhapticsType = DeviceTarget.None)
        {
            Name = name;
            Description = description;
            EffectPlatform = outputMode;
            // The isVisualizerEffect argument is stored as Hidden.
            Hidden = isVisualizerEffect;
            // Built from audioOutputType with interhapticsType passed to Except. AppliesToTarget
            // defers entirely to this container.
            DeviceTargetContainer = new DeviceTargetContainer(audioOutputType).Except(interhapticsType);
            Group = grouping;
            EffectOrder = order;
        }

        public bool AppliesToTarget(DeviceTarget target)
        {
            return DeviceTargetContainer.AppliesToTarget(target);
        }

        public string Name { get; }
        public string Description { get; }
        public string Group { get; }
        public int EffectOrder { get; }
        public OutputMode EffectPlatform { get; }
        public bool Hidden { get; }
        public DeviceTargetContainer DeviceTargetContainer { get; }

        /// <summary>
        /// Every occurrence of "Container" is removed from the type name; for example,
        /// BrakeContainer gives the key part Brake.
        /// </summary>
        internal ITranslatableString GetTranlatableName(Type type)
            => new TranslatableString(
                LocStringsHelper.GetKeyFromString("ShakeItEffect_EffectName", type.Name.Replace("Container", ""), null, null),
                Name);

        internal ITranslatableString GetTranlatableDescription(Type type)
            => new TranslatableString(LocStringsHelper.GetKeyFromString("ShakeItEffect_Description", type.Name.Replace("Container", ""), null, null),
            Description);

        internal ITranslatableString GetTranlatableGroup(Type type)
            => new TranslatableString(LocStringsHelper.GetKeyFromString("ShakeItEffect_GroupName", Group, null, null),
                Group);
    }
}
