/*
 * Copies one correction curve's settings into another by serializing the source curve to JSON and
 * populating the target's existing curve object in place.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Models;
using TaltaZa;

namespace SimHub.Plugins.Motion.Contracts
{
    public static class ICorrectionCurveExtensions
    {
        public static void CopyFrom(this ICorrectionCurve target, ICorrectionCurve source)
        {
            JsonConvert.PopulateObject(source.CorrectionCurve.ToJson(false), target.CorrectionCurve);
        }
    }
}
