/*
 * Data shape for /api/version: the API and server version strings.
 */
using System;

namespace SimHub.Plugins.DataPlugins.OctoPrint.Version
{
    [Api("/api/version")]
    public class Result : ResultBase
    {
        public string api { get; set; }
        public string server { get; set; }
    }
}
