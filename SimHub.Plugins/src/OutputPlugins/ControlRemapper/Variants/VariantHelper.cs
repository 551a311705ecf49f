/*
 * Combines wheel-variant providers behind one lookup: Start creates the providers once and
 * re-raises each provider's VariantChanged as its own, Stop disposes them, and GetVariant asks
 * them in order and returns the first non-null answer, but only when the settings enable
 * recognition of individual wheels.
 */
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Variants
{
    internal class VariantHelper
    {

        List<IVariantProvider> VariantProviders;
        public ControlMapperPluginSettings Settings { get; }

        public event EventHandler VariantChanged;

        public VariantHelper(ControlMapperPluginSettings settings) 
        {
            Settings = settings;
        }

        public void Start()
        {
            if (VariantProviders == null)
            {
                // Checked again under the lock, so two threads calling Start together create only
                // one set of providers.
                lock (typeof(VariantHelper))
                {
                    if (VariantProviders == null)
                    {
                        VariantProviders = new List<IVariantProvider>();
                        VariantProviders.Add(new ValravoVariantProvider());
                        VariantProviders.Add(new SimagicVariantProvider());
                        foreach (var i in VariantProviders)
                        {
                            i.VariantChanged +=(s, e) => VariantChanged?.Invoke(this, e);
                        }   
                    }
                }
            }
        }
        public void Stop()
        {
            if (VariantProviders != null)
            {
                lock (typeof(VariantHelper))
                {
                    if (VariantProviders != null)
                    {
                        foreach (var i in VariantProviders)
                        {
                            i.VariantChanged -= (s, e) => VariantChanged?.Invoke(this, e);
                            (i as IDisposable)?.Dispose();
                        }
                        VariantProviders = null;
                    }
                }
            }
        }      

        public string GetVariant(int vendorId, int productId)
        {
            if (Settings.RecognizeIndiviualWheels)
            {
                // Returns null before Start and after Stop, since the list is null then.
                if (VariantProviders != null) 
                    return (from x in VariantProviders select x.GetVariant(vendorId, productId)).FirstOrDefault(i => i != null);
            }
            return null;
        }
    }
}
