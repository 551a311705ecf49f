/*
 * Adapts a PageMapping and two binding lists to the NextionPageWrap contract. Hotspot geometry is
 * copied out of the mapping, component names are looked up by id, and the two binding lists are
 * returned exactly as assigned.
 */
using NextionCommon.HMI;
using System.Collections.Generic;
using System.Linq;
using NextionCommon.Mapping;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;

namespace SimHub.Plugins.OutputPlugins.Nextion
{
    public class NextionPageWrapV2 : NextionPageWrap
    {
        public PageMapping Page { get; set; }

        public List<EventToPageBinding> EventToPageBindings { get; set; }

        public List<ExpressionValue> ConditionToPageBindings { get; set; }

        public override List<HMIHotSpot> GetHotSpots()
        {
            // Only active hotspots are kept: Left/Top become X/Y and Width/Height become W/H. A
            // new list is built on every call.
            return Page.Hotspots.Where(i => i.Active).Select(i => new HMIHotSpot() { Action = i.HotSpot.Action, H = i.HotSpot.Height, W = i.HotSpot.Width, X = i.HotSpot.Left, Y = i.HotSpot.Top }).ToList();
        }

        public override List<EventToPageBinding> GetEventToPageBindings()
        {
            return EventToPageBindings;
        }

        public override string GetComponentName(byte controlIndex)
        {
            // Returns null when no component has that id, which the caller treats as an unknown
            // control.
            return Page.HMIPage.Components.FirstOrDefault(i => i.Id == controlIndex)?.Name;
        }

        public override List<ExpressionValue> GetConditionToPageBindings()
        {
            return ConditionToPageBindings;
        }
    }
}
