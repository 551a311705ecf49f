using System;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes
{
    /// <summary>
    /// Marks an LED effect as offered by the effect picker: its order, name, description and group.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ContainerMetadataAttribute : Attribute
    {
        public ContainerMetadataAttribute(int factoryOrder, string name, string description, string groupPath = null, bool hidden = false, bool enableAdditionnalGroupEditor = false)
        {
            FactoryOrder = factoryOrder;
            Name = name;
            Description = description;
            GroupPath = groupPath;
            Hidden = hidden;
            EnableAdditionnalGroupEditor = enableAdditionnalGroupEditor;
        }

        public int FactoryOrder { get; }
        public string Name { get; }
        public string Description { get; }
        public string GroupPath { get; }
        public bool Hidden { get; }
        public bool EnableAdditionnalGroupEditor { get; }
    }

    public static class ContainerMetadata
    {
        /// <summary>Factory orders of the effect groups.</summary>
        public static class ContainerGroup
        {
            public const int Status = 0;
        }
    }
}
