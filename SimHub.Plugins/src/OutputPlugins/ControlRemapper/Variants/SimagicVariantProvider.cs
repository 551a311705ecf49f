/*
 * Supplies a wheel name for bases with the listed vendor and product ids by watching base-to-wheel
 * connections from a listener. On each connection change, connections are grouped by base product
 * id. Bases that report exactly one distinct wheel id map to that wheel's name; bases with
 * conflicting wheel ids are dropped. The new map replaces the old one under a lock only when it
 * differs, and VariantChanged is raised after the lock is released.
 */
using LanleLio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Variants
{
    public class SimagicVariantProvider : IVariantProvider, IDisposable
    {
        private const int VendorId = 0x3670;
        private static readonly HashSet<int> AlphaEvoPids = new HashSet<int> { 0x500, 0x501, 0x502 };

        private readonly SimagicBaseWheelListener wheelListener;
        private readonly object variantsLock = new object();
        private Dictionary<int, string> variants = new Dictionary<int, string>();

        public SimagicVariantProvider()
        {
            wheelListener = new SimagicBaseWheelListener();
            wheelListener.ConnectionsChanged += WheelListener_ConnectionsChanged;
            // Fills the map once at construction, so GetVariant can answer before the first change
            // event arrives.
            RefreshVariants();
        }

        public event EventHandler VariantChanged;

        public string GetVariant(int vendorid, int productid)
        {
            if (vendorid != VendorId || !AlphaEvoPids.Contains(productid))
            {
                return null;
            }

            // The lock pairs with the swap in SetVariants, so a reader sees either the old map or
            // the new one.
            lock (variantsLock)
            {
                return variants.TryGetValue(productid, out var productName) ? productName : null;
            }
        }

        private void WheelListener_ConnectionsChanged(object sender, EventArgs e)
        {
            RefreshVariants();
        }

        private void RefreshVariants()
        {
            // For example, a base 0x500 reporting wheel 0x0804 twice maps to that wheel's name,
            // while a base reporting both 0x0804 and 0x0806 is left out; an unlisted wheel id
            // still enters the map, but with a null name.
            var detectedVariants = wheelListener.GetConnections()
                .GroupBy(i => i.BasePid)
                .Where(i => i.Select(j => j.WheelPid).Distinct().Count() == 1)
                .ToDictionary(i => i.Key, i => GetWheelName(i.First().WheelPid));

            SetVariants(detectedVariants);
        }

        private void SetVariants(Dictionary<int, string> detectedVariants)
        {
            bool changed;
            lock (variantsLock)
            {
                // Comparing the counts and then each key and value catches any added, removed or
                // renamed entry.
                changed = variants.Count != detectedVariants.Count
                    || variants.Any(i => !detectedVariants.TryGetValue(i.Key, out var productName) || productName != i.Value);
                if (changed)
                {
                    variants = detectedVariants;
                }
            }

            if (changed)
            {
                // Raised outside the lock, so handlers never run while the lock is held.
                VariantChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private static string GetWheelName(int wheelPid)
        {
            switch (wheelPid)
            {
                case 0x0804:
                    return "Zeus Formula";
                case 0x0806:
                    return "Zeus GT";
                case 0x0807:
                    return "Zeus Sport";
                default:
                    return null;
            }
        }

        public void Dispose()
        {
            wheelListener.ConnectionsChanged -= WheelListener_ConnectionsChanged;
            // The handler is detached before the listener is disposed, so no refresh runs against
            // a disposed listener.
            wheelListener.Dispose();
        }
    }
}
