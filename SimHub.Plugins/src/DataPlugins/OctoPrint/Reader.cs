/*
 * Fetches and parses one OctoPrint endpoint. Read takes the path from the Api attribute on T,
 * sends a request to server plus path with the key as the apikey query value, and deserializes the
 * body into T with DataContractJsonSerializer. An HTTP error that carries a response becomes a new
 * T whose only set member is Error.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;

namespace SimHub.Plugins.DataPlugins.OctoPrint
{
    public class Reader<T>
        where T: ResultBase, new()
    {

        public static T Read(string server, string apiKey)
        {
            var attr = typeof(T).GetCustomAttributes(typeof(ApiAttribute), false).FirstOrDefault() as ApiAttribute;
            if (attr == null)
            {
                throw new InvalidOperationException("Result type must have an ApiAttribute");
            }

            var serializer = new DataContractJsonSerializer(typeof(T));
            try
            {
                var req = WebRequest.Create(server + attr.Path + "?apikey=" + apiKey);
                req.Timeout = 2000;
                using (var resp = req.GetResponse())
                {
                    return (T)serializer.ReadObject(resp.GetResponseStream());
                }
            }
            catch (WebException e)
            {
                // With no response, as on a timeout or refused connection, the exception is
                // rethrown to the caller.
                if (e.Response == null)
                    throw;
                var ret = new T();
                ret.Error = new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
                return ret;
            }
            
        }
    }
}
