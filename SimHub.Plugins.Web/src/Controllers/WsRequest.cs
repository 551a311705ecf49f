/*
 * Message shape with an id, an action name and named parameter values.
 */
using System.Collections.Generic;

namespace SimHub.Plugins.Web.Controllers
{
    public class WsRequest
    {
        public string Id { get; set; }

        public string Action { get; set; }

        public Dictionary<string, object> Params { get; set; }
    }
}
