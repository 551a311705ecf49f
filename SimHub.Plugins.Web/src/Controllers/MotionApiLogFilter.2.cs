/*
 * Action filter that writes debug log lines for motion API calls. Before the action it logs the
 * method and path, the query string when there is one, and each bound action argument; after the
 * action it logs the response status.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using SimHub.Logging;

namespace SimHub.Plugins.Web.Controllers
{
    public class MotionApiLogFilter : IActionFilter
    {
        public MotionApiLogFilter()
        {
        }

        public void OnActionExecuting(ActionExecutingContext context)
        {
            var request = context.HttpContext.Request;

            Current.DebugFormat("[MotionAPI] {Method} {Path}", request.Method, request.Path);

            if (request.QueryString.HasValue)
            {
                Current.DebugFormat("[MotionAPI] Query: {Query}", request.QueryString.Value);
            }

            // Argument values are logged as they were bound, so data that reaches parameters
            // appears in the debug log.
            foreach (var arg in context.ActionArguments)
            {
                Current.DebugFormat("[MotionAPI] Arg {Key} = {Value}", arg.Key, arg.Value);
            }
        }

        public void OnActionExecuted(ActionExecutedContext context)
        {
            // This runs before the action's result is written, so the status may not yet reflect
            // that result.
            var statusCode = context.HttpContext.Response.StatusCode;
            Current.DebugFormat("[MotionAPI] Completed with status {StatusCode}", statusCode);
        }
    }
}
