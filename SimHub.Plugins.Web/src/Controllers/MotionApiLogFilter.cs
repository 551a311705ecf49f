/*
 * Writes debug log lines around each MVC action it is applied to: before the action, the HTTP
 * method, path, query string and bound arguments; after it, the response status code.
 */
using Microsoft.AspNetCore.Mvc.Filters;

namespace SimHub.Plugins.Web.Controllers
{
    /// <summary>
    /// Logs motion API calls for debugging purposes.
    /// </summary>
    public class MotionApiLogFilter : IActionFilter
    {
        public void OnActionExecuting(ActionExecutingContext context)
        {
            var request = context.HttpContext.Request;
            SimHub.Logging.Current.DebugFormat("[MotionAPI] {Method} {Path}", request.Method, request.Path);

            // Skipped when the request has no query string.
            if (request.QueryString.HasValue)
                SimHub.Logging.Current.DebugFormat("[MotionAPI] Query: {Query}", request.QueryString.Value);

            // One line per bound action argument, keyed by parameter name, logged after model
            // binding.
            foreach (var arg in context.ActionArguments)
                SimHub.Logging.Current.DebugFormat("[MotionAPI] Arg {Key} = {Value}", arg.Key, arg.Value);
        }

        public void OnActionExecuted(ActionExecutedContext context)
        {
            var status = context.HttpContext.Response.StatusCode;
            SimHub.Logging.Current.DebugFormat("[MotionAPI] Completed with status {StatusCode}", status);
        }
    }
}
