/*
 * Replaces each motion component in the caller's own list with a copy whose output has gone
 * through its active scale and the soft-limit settings; a component with no active scale keeps its
 * current output. If scaling throws, the component is logged as indented JSON, with its axis when
 * a scale was found, and the exception is rethrown unchanged, so later components stay
 * unprocessed.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;
using SimHub.Motion;
using SimHub.Plugins;

namespace SimHub.Plugins.Motion.Effects.Filters
{
    internal class FilterBasicInOutScaling
    {
        public IList<MotionEffectComponent> Process(IList<MotionEffectComponent> components, ISoftLimitSettings inOutProcessing)
        {
            for (var i = 0; i < components.Count; i++)
            {
                var component = components[i];
                var scale = component.GetActiveScale();

                try
                {
                    var output = scale != null ?
                        component.GetScaledOutputValue(scale, component.ClampOutput, inOutProcessing) :
                        component.OutputValue;

                    components[i] = new MotionEffectComponent(component, output);
                }
                catch
                {
                    var message = scale != null ?
                        $"Scaling filter error {component.MotionAxis} : {JsonConvert.SerializeObject(component, formatting: Formatting.Indented)}" :
                        $"Scaling filter error : {JsonConvert.SerializeObject(component, formatting: Formatting.Indented)}";

                    MotionLogging.Current.Error(message);

                    throw;
                }
            }

            // The returned list is the same instance that was passed in, now modified.
            return components;
        }
    }
}
