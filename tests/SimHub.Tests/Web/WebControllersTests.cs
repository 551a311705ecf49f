using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using SimHub.Plugins;
using SimHub.Plugins.Web.Controllers;
using Xunit;

namespace SimHub.Tests.Web
{
    /// <summary>
    /// The web API controllers as the framework calls them (Kestrel's startup is left out with Motion):
    /// an action method on a fresh controller, a filter on the action's context.
    /// </summary>
    public class WebControllersTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "WebControllersTests" + Guid.NewGuid().ToString("N"));
        private readonly PluginManager manager;
        private readonly List<string> runs = new List<string>();

        public WebControllersTests()
        {
            manager = new PluginManager(root);
            // Each run records the action's name.
            manager.AddAction("Horn", typeof(WebControllersTests), (pm, name) => runs.Add(name));
        }

        public void Dispose()
        {
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ExternalInputPressAndReleaseRunTheirMappedActions()
        {
            // The same trigger is mapped twice, once for the press and once for the release.
            manager.Settings.InputActionMapping.Add(new InputMapping { Trigger = "ExternalInputController.Button1", Target = "WebControllersTests.Horn", PressType = PressType.Press });
            manager.Settings.InputActionMapping.Add(new InputMapping { Trigger = "ExternalInputController.Button1", Target = "WebControllersTests.Horn", PressType = PressType.Release });
            var controller = new ExternalInputController();

            var pressed = controller.Press("Button1", "phone");
            // The press runs its action before Press returns, so no wait is needed.
            Assert.Single(runs);
            Assert.Equal("OK", Assert.IsType<JsonResult>(pressed).Value);

            controller.Release("Button1", "phone");
            Assert.Equal(2, runs.Count);
            // Button2 has no mapping, so releasing it runs nothing.
            controller.Release("Button2", "phone");
            Assert.Equal(2, runs.Count);
        }

        /// <summary>
        /// Only actions of controllers with this attribute are filtered.
        /// </summary>
        [MotionApiEnabled]
        public class MarkedController : Controller
        {
            public IActionResult Get() => Ok();
        }

        public class UnmarkedController : Controller
        {
            public IActionResult Get() => Ok();
        }

        private static ActionExecutingContext ContextOf(Type controller)
        {
            // The filter finds the attribute through the descriptor's controller type.
            var descriptor = new ControllerActionDescriptor { ControllerTypeInfo = controller.GetTypeInfo(), MethodInfo = controller.GetMethod("Get") };
            var actionContext = new ActionContext(new DefaultHttpContext(), new RouteData(), descriptor);
            return new ActionExecutingContext(actionContext, new List<IFilterMetadata>(), new Dictionary<string, object>(), null);
        }

        [Fact]
        public void MotionApiActionAnswersNotFoundUntilTheApiIsEnabled()
        {
            var enabled = false;
            // The flag is read through the delegate on each call, so changing "enabled" below
            // takes effect at once.
            var filter = new MotionApiEnabledFilter(() => enabled);

            var refused = ContextOf(typeof(MarkedController));
            filter.OnActionExecuting(refused);
            // A Result set by the filter short-circuits the action with a 404.
            Assert.IsType<NotFoundResult>(refused.Result);

            enabled = true;
            var allowed = ContextOf(typeof(MarkedController));
            filter.OnActionExecuting(allowed);
            // A null Result lets the action run.
            Assert.Null(allowed.Result);
        }

        [Fact]
        public void ActionsWithoutTheMotionApiMarkAreNotFiltered()
        {
            var filter = new MotionApiEnabledFilter(() => false);
            var context = ContextOf(typeof(UnmarkedController));
            filter.OnActionExecuting(context);
            Assert.Null(context.Result);
        }

        [Fact]
        public void MonitorCaptureRefusesAnUnknownAuthorization()
        {
            // A random Guid matches no authorization.
            var result = new CaptureController().RemoteRenderPicture(Guid.NewGuid()).Result;
            Assert.IsType<NotFoundResult>(result);
        }
    }
}
