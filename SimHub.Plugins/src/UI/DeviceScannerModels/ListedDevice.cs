namespace SimHub.Plugins.UI.DeviceScannerModels
{
    /// <summary>
    /// One device reported by an ILister; UniqueId tells repeated reports of the same device apart.
    /// </summary>
    public class ListedDevice
    {
        public string UniqueId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The device model is not known to be supported.
        /// </summary>
        public bool UnknownSupport { get; set; }

        /// <summary>
        /// Set by the scanner from ILister.IsAlreadyInUse.
        /// </summary>
        public bool AlreadyInUse { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Description) ? Name : Name + " (" + Description + ")";
        }
    }

    /// <summary>
    /// Listed device carrying the lister's own device object.
    /// </summary>
    public class ListedDevice<T> : ListedDevice
    {
        public T Device { get; set; }
    }
}
