using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System;
using System.Linq;

namespace SimHub.Plugins.Web.Controllers
{
    // Attribut pour l'autorisation d'appel de la web API
    // Si pas autorisé, retourne 404
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class MotionApiEnabledAttribute : Attribute { }

    public class MotionApiEnabledFilter : IActionFilter
    {
        private readonly Func<bool> _isApiEnabled;

        public MotionApiEnabledFilter(Func<bool> isApiEnabled)
        {
            _isApiEnabled = isApiEnabled;
        }

        public void OnActionExecuting(ActionExecutingContext context)
        {
            var attrs = context.ActionDescriptor.EndpointMetadata.OfType<MotionApiEnabledAttribute>();
            if (!attrs.Any())
                return;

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
