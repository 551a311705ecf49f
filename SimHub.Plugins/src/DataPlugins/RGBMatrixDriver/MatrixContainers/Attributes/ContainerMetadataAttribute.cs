using System;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Attributes
{
    /// <summary>
    /// Marks a matrix effect as offered by the effect picker: its order, name, description, group and the
    /// device kinds (flags) it can draw on.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ContainerMetadataAttribute : Attribute
    {
        public ContainerMetadataAttribute(int factoryOrder, string name, string description, string uiGroup = null, bool hidden = false, DeviceKind deviceKind = DeviceKind.Any)
        {
            FactoryOrder = factoryOrder;
            Name = name;
            Description = description;
            Group = uiGroup;
            Hidden = hidden;
            DeviceKind = deviceKind;
        }

        public ContainerMetadataAttribute(int factoryOrder, string name, string description, string uiGroup, bool hidden, bool enableAdditionnalGroupEditor)
            : this(factoryOrder, name, description, uiGroup, hidden)
        {
            EnableAdditionnalGroupEditor = enableAdditionnalGroupEditor;
        }

        public int FactoryOrder { get; }
        public string Name { get; }
        public string Description { get; }
        public string Group { get; }
        public bool Hidden { get; }
        public DeviceKind DeviceKind { get; }
        public bool EnableAdditionnalGroupEditor { get; }
    }
}
