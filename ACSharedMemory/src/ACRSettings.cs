/*
 * Holds one boolean option, ReconstructAccelerations, which starts out enabled.
 */
using System;
using Newtonsoft.Json;

namespace ACSharedMemory
{
    public class ACRSettings
    {
        public Boolean ReconstructAccelerations { get; set; } = true;        
    }
}
