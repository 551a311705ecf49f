/*
 * Drives a Nextion display from a template and mapping file pair. The constructor loads both files
 * into NextionMapping and wraps each page with its idle, in-game, skip, virtual, event and
 * condition settings. On each update, UpdateComponents walks a page's components and takes each
 * one's cached status list from GetMappings. It evaluates every binding through the formula
 * engine, which is this class itself, and sends a command built by GetCommand when the value
 * changed. The status objects keep the last value and refresh time between calls, which lets
 * unchanged or throttled values be skipped. Click actions are looked up per page and component,
 * with a fallback to the global one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using NextionCommon;
using NextionCommon.HMI;
using NextionCommon.Mapping;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.Nextion
{
    public class NextionTemplateParserV2 : NextionTemplateParserBase<NextionPageWrapV2>
    {
        /// <summary>
        /// Per-property state for one component on one page: where the value comes from, plus the
        /// last value sent and when it was sent, used to skip unchanged or throttled updates.
        /// </summary>
        abstract class MappingStatusBase
        {
            public abstract string TargetPropertyName { get; }
            public abstract Type TargetType { get; }
        
            public DateTime LastRefresh;

            /// <summary>
            /// Starts null, so the first non-null value computed never equals it and is always
            /// sent.
            /// </summary>
            public object LastValue;

            public abstract object GetNewValue(IFormulaEngine engine);

            /// <summary>
            /// When several sources target the same property, the lowest number wins; see
            /// GetMappings.
            /// </summary>
            public int Priority { get; set; }
            
            /// <summary>
            /// Milliseconds; 0 or less turns throttling off in UpdateComponents.
            /// </summary>
            public int RefreshDelay { get; set; }
        }

        /// <summary>
        /// Takes its value and target property from a component role's value provider instead of
        /// from a binding formula.
        /// </summary>
        private class RoleMappingStatus : MappingStatusBase
        {
            public override string TargetPropertyName => RoleMapping.TargetPropertyName;
            public override Type TargetType => RoleMapping.TargetType;

            public SimHub.Plugins.OutputPlugins.Nextion.Roles.IRoleValueProvider RoleMapping { get; internal set; }
        
            public override object GetNewValue(IFormulaEngine engine)
            {
                return RoleMapping.GetNewValue(engine);
            }
        }
        
        /// <summary>
        /// Evaluates one dashboard binding formula and converts the result to the type the target
        /// property needs.
        /// </summary>
        private class MappingStatus : MappingStatusBase
        {
            public DashboardBindingData BindingData;

            public override string TargetPropertyName => BindingData.TargetPropertyName;
            public override Type TargetType => BindingData.TargetType;

            public override object GetNewValue(IFormulaEngine engine)
            {
                // Visibility becomes a bool after the result is truncated to int, so 0.9 gives
                // false and 1.2 gives true.
                if (TargetPropertyName == "vis")
                {
                    var result = engine.ParseValueOrDefault(BindingData.Formula, 0d);
                    return (int) result > 0;
                }
                
                // A name of exactly five characters starting with "plot", such as "plot0", is a
                // waveform channel; its value is truncated to int.
                if (TargetPropertyName.StartsWith("plot")&& TargetPropertyName.Length == 5)
                {
                    var result = engine.ParseValueOrDefault(BindingData.Formula, 0d);
                    return (int) result;
                }
                
                if (TargetType == typeof(string))
                {
                    // A null result becomes an empty string, so the format path below still runs
                    // when a FormatString is set.
                    var objValue = engine.ParseValue(BindingData.Formula) ?? "";

                    string result = null;
                    if (!string.IsNullOrEmpty(BindingData.FormatString) && objValue != null)
                    {
                        result = BindingData.Format(objValue);
                    }
                    else
                    {
                        result = (objValue ?? "").ToString();
                    }

                    return result;
                }
                
                if (TargetType == typeof(double))
                {
                    return engine.ParseValueOrDefault(BindingData.Formula, 0d);
                }

                if (TargetType == typeof(int))
                {
                    var result = engine.ParseValueOrDefault(BindingData.Formula, 0d);
                    return (int) result;
                }

                // Gradient bindings pick a colour for the value and convert it with To565Color;
                // otherwise the number itself, truncated to int, is sent as the colour.
                if (TargetType == typeof(Color))
                {
                    var value = engine.ParseValueOrDefault(BindingData.Formula, 0d);
                    int parsedValue = 0;
                    if (BindingData.IsColorGradient)
                    {
                        parsedValue = NextionUtils.To565Color(BindingData.GetColor(value));
                    }
                    else
                    {
                        parsedValue = (int)value;
                    }
                    return parsedValue;
                }

                // Any other target type yields null, which UpdateComponents treats as nothing to
                // send.
                return null;
            }
        }

        public NextionTemplateParserV2(
            PluginManager manager, 
            string templateFile, 
            string mappingFile, 
            bool debug, 
            int idx, 
            int controlsDebouncing,
            DataPlugins.RGBDriver.RGBLedsDriver leddriver) : base(
                manager, 
                idx, 
                debug, 
                templateFile, 
                mappingFile, 
                controlsDebouncing,
                leddriver)
        {
            
            NextionMapping = NextionMapping.FromFiles(templateFile, mappingFile);

            _Pages = NextionMapping.Pages.Select(i =>
            {
                var result = new NextionPageWrapV2()
                {
                    IdIdle = i.Idle,
                    IsInGame = i.InGame,
                    Name = i.PageName,
                    NextionId = i.HMIPage.Id,
                    Page = i,
                    IsSkip = i.Skip,
                    IsVirtual = i.IsVirtual
                };
                // Each event mapping becomes a binding that carries its event name and duration.
                result.EventToPageBindings = i.EventMappings
                    .Select(j => new EventToPageBinding(j.EventName, j.Duration))
                    .ToList();

                // The page's ConditionToPage is included only when its expression is non-empty;
                // otherwise the list stays empty.
                result.ConditionToPageBindings = string.IsNullOrEmpty(i.ConditionToPage?.Expression) ? 
                    new List<ExpressionValue>() : 
                    new List<ExpressionValue>() { i.ConditionToPage };

                return result;
            }).ToList();
            
            CreateActions();
        }

        public NextionMapping NextionMapping { get; }

        /// <summary>
        /// Returns the component's own click action, else its global click action; null or "None"
        /// in both places, or an unknown page, gives null.
        /// </summary>
        protected override string GetClickAction(string pageName, string compName)
        {
            var page = NextionMapping.Pages.FirstOrDefault(i => i.PageName == pageName);
            if (page != null)
            {
                var comp = page.Components.FirstOrDefault(i => i.ComponentName == compName);
                var action = comp?.ClickAction;
                if (action == null || action == "None")
                {
                    action =
                        page.Components.FirstOrDefault(i => i.ComponentName == compName)?.GlobalClickAction;
                    if (action == null || action == "None")
                    {
                        return null;
                    }
                }

                return action;
            }

            return null;
        }

        /// <summary>
        /// The "#page" pseudo-component addresses the page itself, and a global component is
        /// qualified with its page name, for example "main.t0".
        /// </summary>
        private static string GetName(NextionPageWrapV2 page, ComponentMapping c)
        {
            if (c.ComponentName == "#page")
                return page.Page.HMIPage.Name;

            if (c.HMIComponent.Global)
            {
                return $"{page.Page.HMIPage.Name}.{c.ComponentName}";
            }

            return c.ComponentName;
        }

        /// <summary>
        /// Builds the status list for a component and page pair once and then reuses it, so
        /// LastValue and LastRefresh survive between updates; a key such as "t0|main" keeps the
        /// same component name on different pages apart.
        /// </summary>
        private List<MappingStatusBase> GetMappings(ComponentMapping c, PageMapping page)
        {
            return MappingStatuses.GetOrAdd(c.ComponentName + "|" + page.PageName, () =>
            {
                List<MappingStatusBase> globalResult = new List<MappingStatusBase>();

                // Sources are gathered with priorities: page bindings 1, component role 2, global
                // bindings 3, global role 4; bindings marked IsNone are dropped.
                globalResult.AddRange(
                    c.PropertyBindings.Select(i => i.Binding)
                    .Where(i => !i.IsNone)
                    .Select(i => new MappingStatus()
                        {
                            BindingData = i,
                            RefreshDelay = c.RefreshDelay,
                            Priority = 1
                        }));

                if (c.ComponentRole != null)
                {
                    globalResult.AddRange(c.ComponentRole.GetValueProviders().Select(i =>
                        new RoleMappingStatus
                        {
                            RoleMapping = i,
                            RefreshDelay = c.RefreshDelay,
                            Priority = 2
                        }));
                }
                
                
                
                globalResult.AddRange(
                    c.GlobalPropertyBindings.Select(i => i.Binding)
                        .Where(i => !i.IsNone)
                        .Select(i => new MappingStatus()
                        {
                            BindingData = i,
                            RefreshDelay = c.RefreshDelay,
                            Priority = 3
                        }));

                if (c.GlobalComponentRole != null)
                {
                    globalResult.AddRange(c.GlobalComponentRole.GetValueProviders().Select(i =>
                        new RoleMappingStatus
                        {
                            RoleMapping = i,
                            RefreshDelay = c.RefreshDelay,
                            Priority = 4
                        }
                    ));
                }

                // Only one source is kept per target property, the one with the lowest Priority;
                // for example, a txt bound both on the page (1) and globally (3) uses the page
                // binding.
                return globalResult
                    .GroupBy(i => i.TargetPropertyName)
                    .Select(i => i.OrderBy(j => j.Priority).First())
                    .ToList();
        }, false);
        }

        /// <summary>
        /// Sends each bound property of the page's components whose value changed (every one when
        /// forced), at most once per RefreshDelay; a waveform's "plotN" adds its point on every frame.
        /// </summary>
        protected override void UpdateComponents(NextionPageWrapV2 page, bool forceRender)
        {
            foreach (var c in page.Page.Components)
            {
                var name = GetName(page, c);
                foreach (var m in GetMappings(c, page.Page))
                {
                    // Read once per mapping, so the throttle test and the stored LastRefresh both
                    // use the time of this check.
                    var now = DateTime.Now;
                    // Forced renders ignore the throttle; with RefreshDelay 200, a check 150 ms
                    // after the last send is skipped.
                    if (!forceRender && m.RefreshDelay > 0 && (now - m.LastRefresh).TotalMilliseconds < m.RefreshDelay)
                        continue;
                    var value = m.GetNewValue(this);
                    // Plot values are never compared with the last one, because each frame must
                    // add a new point even when it repeats.
                    var isPlot = m.TargetPropertyName.StartsWith("plot") && m.TargetPropertyName.Length == 5;
                    if (value == null || (!forceRender && !isPlot && Equals(value, m.LastValue)))
                        continue;
                    // LastRefresh moves only when a command is sent, so an unchanged value is
                    // evaluated again on the next call rather than waiting out the delay.
                    m.LastValue = value;
                    m.LastRefresh = now;
                    Nextion.SendCommand(GetCommand(c, name, m.TargetPropertyName, value));
                }
            }
        }

        /// <summary>
        /// The instruction that sets the property: "vis t0,1", "add 2,0,50" (waveform id, channel,
        /// value), "t0.txt=\"12\"" or "n0.val=12".
        /// </summary>
        private static string GetCommand(ComponentMapping c, string name, string property, object value)
        {
            if (property == "vis")
                return $"vis {name},{((bool)value ? 1 : 0)}";
            // The fifth character of the property name is used as the waveform channel, and the
            // component Id is used as the waveform id.
            if (property.StartsWith("plot") && property.Length == 5)
                return $"add {c.HMIComponent.Id},{property[4]},{value}";
            // Backslashes are escaped before quotes; the reverse order would double the backslash
            // added for each quote. For example, a"b becomes t0.txt="a\"b".
            if (value is string text)
                return name + "." + property + "=\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            // Invariant culture keeps a period as the decimal separator, so 1.5 is sent as 1.5 and
            // not 1,5, whatever the machine's locale.
            return $"{name}.{property}={Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)}";
        }

        protected override IList<NextionPageWrapV2> Pages => _Pages;
        private IList<NextionPageWrapV2> _Pages;

        /// <summary>
        /// Keyed by "component|page"; holds the status lists built by GetMappings for the life of
        /// this parser.
        /// </summary>
        private Dictionary<string,List<MappingStatusBase>> MappingStatuses = new Dictionary<string, List<MappingStatusBase>>();
    }
}
