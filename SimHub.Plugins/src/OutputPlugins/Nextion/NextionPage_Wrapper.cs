/*
 * Describes Nextion display pages for the output plugin: when a page may be shown, its hotspots,
 * the event and condition bindings that switch pages, and lookup of component names by index.
 * NextionPageWrapLegacy serves these from an HMIPage and from binding lists the caller assigns.
 */
using NextionCommon.HMI;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.OutputPlugins.Nextion {
    public class EventToPageBindingLegacy {
        public int Duration;
        public HMIPage TargetPage;
        public string EventName;
        public EventToPageBindingLegacy(string eventName, HMIPage targetPage, int duration) {
            EventName = eventName;
            TargetPage = targetPage;
            Duration = duration;
        }
    }

    public abstract class NextionPageWrap {
        public string Name { get; set; }
        public bool IsInGame { get; set; }
        public bool IdIdle { get; set; }
        public bool IsSkip { get; set; }
        public bool IsVirtual { get; set; }
        public int NextionId { get; set; }

        /// <summary>
        /// In-game pages are allowed only while a game runs, and IdIdle pages only while none runs.
        /// A page with both flags is always allowed; one with neither is never allowed.
        /// </summary>
        public bool IsAllowed(bool gameRunning) => (gameRunning && IsInGame) || (!gameRunning && IdIdle);

        public abstract System.Collections.Generic.List<NextionCommon.HMI.HMIHotSpot> GetHotSpots();
        public abstract System.Collections.Generic.List<EventToPageBinding> GetEventToPageBindings();
        public abstract List<ExpressionValue> GetConditionToPageBindings();
        public abstract string GetComponentName(byte controlIndex);
    }

    public class NextionPageWrapLegacy : NextionPageWrap {
        public NextionCommon.HMI.HMIPage Page { get; set; }
        public System.Collections.Generic.List<EventToPageBinding> EventToPageBindings { get; set; }
        public System.Collections.Generic.List<ExpressionValue> ConditionToPageBindings { get; set; }
        public override List<HMIHotSpot> GetHotSpots() {
            return Page.HotSpots;
        }
        public override List<EventToPageBinding> GetEventToPageBindings() {
            return EventToPageBindings;
        }
        /// <summary>
        /// Returns the name of the first component whose Id equals the index, or null if none
        /// matches.
        /// </summary>
        public override string GetComponentName(byte controlIndex) {
            return Page.Components.FirstOrDefault(i => i.Id == controlIndex)?.Name;
        }

        public override List<ExpressionValue> GetConditionToPageBindings() {
            return ConditionToPageBindings;
        }
    }

}
