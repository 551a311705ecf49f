/*
 * Settings for USBD480NX displays: no LED file, attachable to a specific device id, driver
 * required. RevisionIds is kept out of JSON and drives the derived SubFamilyId. The manager it
 * creates always runs in an external process.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SimHub.BitmapDisplay.AX206;
using SimHub.BitmapDisplay.USBD480NX;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.TSS;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480
{
    public class USBD480NXSettings : BitmapDisplaySettings<USBD480NXSettings>
    {
        /// <summary>
        /// Starts empty, so a fresh instance never reports a null list.
        /// </summary>
        private List<int> revisionIds = new List<int>();

        public USBD480NXSettings() : base(null)
        {
        }

        [JsonIgnore]
        public override bool IsLedsSupported => false;

        [JsonIgnore]
        public override bool CanAttachToASpecificId => true;
        
        [JsonIgnore]
        public override bool RequireDriver => true;

        [JsonIgnore]
        public List<int> RevisionIds
        {
            get => revisionIds;
            set
            {
                // List equality is by reference here, so setting a new list with the same contents
                // still raises notifications.
                if (Equals(revisionIds, value)) return;
                revisionIds = value;
                // SubFamilyId is derived from RevisionIds, so both changes are announced.
                OnPropertyChanged(PropertyNames.SubFamilyId);
                OnPropertyChanged(PropertyNames.RevisionIds);
                
            }
        }

        [JsonIgnore]
        public override string SubFamilyId => RevisionIds?.FirstOrDefault().ToString();

        public override BitmapDisplayBase CreateManagerInstance()
        {
            return new RemoteUSBD480NXManager(this) { UseExternalProcess = true };
        }
    }
}
