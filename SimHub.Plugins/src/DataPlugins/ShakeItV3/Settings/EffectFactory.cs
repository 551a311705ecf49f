/*
 * Describes one kind of effect: the container type it creates, its translatable name, description
 * and group, its device placements, output mode, ordering and grouping flags. The properties can
 * be set only from inside the assembly, and the placements are exposed to consumers through
 * GetPlacements.
 */
using GameReaderCommon.Enums;
using System;
using System.Collections.Generic;
using WelraLix;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings
{  
    public class EffectFactory : IPlacementProvider
    {

        #region FactoryProperties

        public Type ContainerType { get; internal set; }
        public ITranslatableString Name { get; internal set; }
        public ITranslatableString Description { get; internal set; }
        public IEnumerable<FFBPlacement> Placements { get; internal set; }
        public EffectsContainers.OutputMode Platform { get; internal set; }
        public bool Hidden { get; internal set; }
        public ITranslatableString Group { get; internal set; }
        public int EffectOrder { get; internal set; }
        public bool IsGroup { get; internal set; }
        public bool IsConditionalGroup { get; internal set; }
        public EffectsContainers.DeviceTargetContainer DeviceTargetContainer { get; internal set; }

        #endregion

        #region Placements

        public event EventHandler PlacementChanged;
        /// <summary>
        /// Returns the stored sequence as is, so it is null if Placements was never assigned.
        /// </summary>
        public IEnumerable<FFBPlacement> GetPlacements()
        {
            return Placements;
        }
        #endregion
    }
}
