/*
 * Turns the Route attributes on MotionController's public instance methods into route templates,
 * then maps an action path to a method and its route parameters. Templates and paths are split on
 * '/', and the path is matched against the template segment by segment. Literal segments compare
 * case-insensitively, and "{name}" or "{name?}" segments capture values. Resolve returns the first
 * registered route that matches.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SimHub.Plugins.Web.Controllers
{
    public class WebSocketRoute
    {
        public string[] Segments { get; }
        public List<(string name, bool isOptional)> Parameters { get; } = new List<(string, bool)>();
        public MethodInfo Method { get; }
        public Type ControllerType { get; }

        public WebSocketRoute(string routeTemplate, MethodInfo method, Type controllerType)
        {
            ControllerType = controllerType;
            Method = method;

            // A leading slash is ignored and empty segments are dropped, so "/a//b" and "a/b"
            // split the same way.
            if (routeTemplate.StartsWith("/")) routeTemplate = routeTemplate.Substring(1);
            var segs = routeTemplate.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            Segments = segs;

            foreach (var s in segs)
            {
                if (s.StartsWith("{") && s.EndsWith("}"))
                {
                    // E.g. "{id?}" yields ("id", optional); "{id}" yields ("id", required).
                    var raw = s.Trim('{', '}');
                    bool opt = raw.EndsWith("?");
                    if (opt) raw = raw.TrimEnd('?');
                    Parameters.Add((raw, opt));
                }
            }
        }

        /// <summary>
        /// Returns null when the path does not match and a dictionary of captured values when it
        /// does, which can be empty. Example: template "device/{id}/profile/{name?}" matches
        /// "device/5/profile" as {id: "5"}, but "device" fails because id is required.
        /// </summary>
        public Dictionary<string, string> Match(string path)
        {
            if (path.StartsWith("/")) path = path.Substring(1);
            var parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            // A path with more segments than the template can never match.
            if (parts.Length > Segments.Length) return null;

            var routeParams = new Dictionary<string, string>();
            int paramIndex = 0;

            for (int i = 0; i < Segments.Length; i++)
            {
                var seg = Segments[i];
                if (seg.StartsWith("{"))
                {
                    // parameter segment
                    var (name, opt) = Parameters[paramIndex++];
                    // Parameter segments are matched by position, so a missing optional value
                    // works only at the end of the path.
                    if (i < parts.Length)
                    {
                        routeParams[name] = parts[i];
                    }
                    else if (!opt)
                    {
                        return null; // required param missing
                    }
                }
                else
                {
                    // A literal segment must be present and equal, ignoring case.
                    if (i >= parts.Length) return null;
                    if (!string.Equals(seg, parts[i], StringComparison.OrdinalIgnoreCase)) return null;
                }
            }

            return routeParams;
        }
    }

    public class MotionWebSocketRouteRegistry
    {
        private readonly List<WebSocketRoute> _routes = new List<WebSocketRoute>();

        public MotionWebSocketRouteRegistry(Assembly assembly)
        {
            RegisterRoutes(assembly);
        }

        private void RegisterRoutes(Assembly assembly)
        {
            var controllerType = typeof(MotionController);

            var methods = controllerType.GetMethods(BindingFlags.Instance | BindingFlags.Public);
            foreach (var m in methods)
            {
                // Only the first Route attribute is used; methods without one cannot be reached
                // over the socket.
                var routeAttr = m.GetCustomAttributes<RouteAttribute>().FirstOrDefault();
                if (routeAttr == null) continue;
                _routes.Add(new WebSocketRoute(routeAttr.Template, m, controllerType));
            }
        }

        /// <summary>
        /// Routes are tried in registration order, so when two templates overlap the one registered
        /// first wins.
        /// </summary>
        public (Type controllerType, MethodInfo method, Dictionary<string, string> routeParams)? Resolve(string path)
        {
            foreach (var r in _routes)
            {
                var rp = r.Match(path);
                if (rp != null)
                {
                    return (r.ControllerType, r.Method, rp);
                }
            }

            return null;
        }
    }
}
