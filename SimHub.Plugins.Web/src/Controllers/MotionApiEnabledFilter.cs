using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using System;
using System.Linq;
using System.Reflection;

namespace SimHub.Plugins.Web.Controllers
{
    // Attribut pour l'autorisation d'appel de la web API
    // Si pas autorisé, retourne 404
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class MotionApiEnabledAttribute : Attribute { }

    /// <summary>
    /// Applies to any action, but only actions whose method or controller carries
    /// MotionApiEnabledAttribute are checked; all others pass untouched.
    /// </summary>
    public class MotionApiEnabledFilter : IActionFilter
    {
        private readonly Func<bool> _isApiEnabled;

        public MotionApiEnabledFilter(Func<bool> isApiEnabled)
        {
            _isApiEnabled = isApiEnabled;
        }

        public void OnActionExecuting(ActionExecutingContext context)
        {
            // ASP.NET Core 2.3 (the 2.1 API) has no EndpointMetadata: the mark is read from the action and its controller.
            var action = context.ActionDescriptor as ControllerActionDescriptor;
            var attrs = action == null ? Enumerable.Empty<MotionApiEnabledAttribute>() : action.MethodInfo.GetCustomAttributes<MotionApiEnabledAttribute>(true).Concat(action.ControllerTypeInfo.GetCustomAttributes<MotionApiEnabledAttribute>(true));
            if (!attrs.Any())
                return;

            // The delegate is called on every request, so a change to the setting takes effect at
            // once; setting Result skips the action with a 404.
            if (!_isApiEnabled())
            {
                context.Result = new NotFoundResult();
            }
        }

        public void OnActionExecuted(ActionExecutedContext context)
        {
            // Rien de spécial
        }
    }
}
