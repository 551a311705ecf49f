/*
 * Describes one kind of LED or matrix container that can be created: its display text, its group,
 * its sort order and the runtime type it stands for. The Is* flags are not stored. Each read
 * checks which LED-driver or matrix-driver interfaces or base types ContainerType is assignable
 * from. Together they sort a factory into one category: include, conditional and effect groups are
 * kept out of IsGroup, gradients are kept out of IsMultipleColor, and IsOther is the fallback. If
 * ContainerType is null, every IsAssignableFrom check returns false, so only IsOther is true.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Base;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base;

using System;

using PropertyChanged;

using TaltaZa;

#nullable enable
namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings
{
    [AddINotifyPropertyChangedInterface]
    public class RGBContainerFactory
    {
        public Type ContainerType { get; internal set; }
        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public bool Hidden { get; internal set; }
        public string Group { get; internal set; }
        public int FactoryOrder { get; internal set; }
        public bool IsRestrictedColorSetCompatible { get; internal set; }
        /// <summary>
        /// A plain group is any container with children, in either driver, unless it is already an
        /// include, conditional or effect group, so each group-like type lands in exactly one group
        /// flag.
        /// </summary>
        public bool IsGroup => !IsIncludeGroup && !IsConditionalGroup && !IsEffectGroup && (typeof(IContainerGroup).IsAssignableFrom(ContainerType) ||
                                                     typeof(IMatrixContainerGroup).IsAssignableFrom(ContainerType) ||
                                                     typeof(RGBDriver.LedsContainers.Base.IContainerChilds).IsAssignableFrom(ContainerType) ||
                                                     typeof(RGBMatrixDriver.MatrixContainers.Base.IContainerChilds).IsAssignableFrom(ContainerType));
        public bool IsIncludeGroup => typeof(RGBDriver.LedsContainers.Base.IncludeProfileGroupContainer).IsAssignableFrom(ContainerType) || typeof(RGBMatrixDriver.MatrixContainers.Base.IncludeProfileGroupContainer).IsAssignableFrom(ContainerType);
        /// <summary>
        /// Gradient types can also implement the multiple-colour interface, so they are excluded
        /// here to keep IsGradient and IsMultipleColor from both being true.
        /// </summary>
        public bool IsMultipleColor => (typeof(RGBDriverCommon.Base.ILed_Multiple).IsAssignableFrom(ContainerType) || typeof(RGBDriverCommon.Base.ILed_Multiple).IsAssignableFrom(ContainerType)) && !IsGradient;
        public bool IsGradient => typeof(ILed_Gradient).IsAssignableFrom(ContainerType);

        public bool IsConditionalGroup => typeof(RGBDriver.LedsContainers.Base.IConditionalGroup).IsAssignableFrom(ContainerType) || typeof(RGBMatrixDriver.MatrixContainers.Base.IConditionalGroup).IsAssignableFrom(ContainerType);

        public bool IsEffectGroup => typeof(RGBDriver.LedsContainers.Base.IEffectGroup).IsAssignableFrom(ContainerType) || typeof(RGBMatrixDriver.MatrixContainers.Base.IEffectGroup).IsAssignableFrom(ContainerType);
        /// <summary>
        /// True only when no other category matched, so adding a new flag means adding its negation
        /// here as well.
        /// </summary>
        public bool IsOther => !IsConditionalGroup && !IsIncludeGroup && !IsEffectGroup && !IsGroup && !IsGradient && !IsMultipleColor;
    }
}
