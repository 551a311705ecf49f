/*
 * A WebClient that applies one Timeout value, in milliseconds, to each request it creates. The
 * value covers both the request and reads and writes on its stream.
 */
#region References
using System;
using System.Net;
#endregion

namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
    internal class MyWebClient : WebClient
    {
        #region Properties
        public int Timeout { get; set; }
        #endregion

        #region Exposed methods
        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest w = base.GetWebRequest(uri);
            w.Timeout = Timeout;
            ((HttpWebRequest)w).ReadWriteTimeout = Timeout;
            return w;
        }
        #endregion
    }
}
