// Written for the Nextion plugin: the mapping of a template's pages (the .hmijmap file,
// NextionMapping.PagesMappings): per page its modes, the condition and events that show it, and per
// component its property bindings, role and click action.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using NextionCommon.HMI;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.OutputPlugins.Nextion.Roles;

namespace NextionCommon.Mapping
{
    public class PageMapping
    {
        public string PageName { get; set; }

        public bool InGame { get; set; }

        public bool Idle { get; set; }

        /// <summary>
        /// Left out of the page cycle (shown only by a goto, an event or its condition).
        /// </summary>
        public bool Skip { get; set; }

        public ExpressionValue ConditionToPage { get; set; }

        public List<EventMapping> EventMappings { get; set; } = new List<EventMapping>();

        public List<ComponentMapping> ComponentsMappings { get; set; } = new List<ComponentMapping>();

        [JsonIgnore]
        public NextionMapping Template { get; set; }

        [JsonIgnore]
        public bool IsVirtual { get; set; }

        /// <summary>
        /// The screen page; a virtual page shows the HMI page it is built on.
        /// </summary>
        [JsonIgnore]
        public HMIPage HMIPage
        {
            get
            {
                var name = IsVirtual ? Template.VirtualPages.FirstOrDefault(i => i.PageName == PageName)?.HMIPageName : PageName;
                return Template.HMIStruct.Pages.FirstOrDefault(i => i.Name == name);
            }
        }

        /// <summary>
        /// One mapping per component of the page, made on first use.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ComponentMapping> Components => HMIPage.Components.Select(GetComponentMapping).ToList();

        [JsonIgnore]
        public IEnumerable<NextionPageHotspot> Hotspots => Template.HotSpots.Select(i => new NextionPageHotspot { HotSpot = i, PageName = PageName });

        private ComponentMapping GetComponentMapping(HMIComponent component)
        {
            var mapping = ComponentsMappings.FirstOrDefault(i => i.ComponentName == component.Name);
            if (mapping == null)
            {
                mapping = new ComponentMapping { ComponentName = component.Name };
                ComponentsMappings.Add(mapping);
            }
            mapping.HMIComponent = component;
            mapping.Page = this;
            return mapping;
        }
    }

    public class EventMapping
    {
        public string EventName { get; set; }

        /// <summary>
        /// How long the page is shown, in milliseconds.
        /// </summary>
        public int Duration { get; set; } = 3000;
    }

    /// <summary>
    /// A component on a page. The global level (GlobalPropertyBindings, GlobalComponentRole,
    /// GlobalClickAction) is the component's mapping on the HMI page that a virtual page is built
    /// on; the page's own level overrides it.
    /// </summary>
    public class ComponentMapping
    {
        public string ComponentName { get; set; }

        public string ClickAction { get; set; }

        /// <summary>
        /// Minimum time between two sends of a property, in milliseconds.
        /// </summary>
        public int RefreshDelay { get; set; }

        public List<ComponentPropertyBinding> PropertyBindings { get; set; } = new List<ComponentPropertyBinding>();

        public IRole ComponentRole { get; set; }

        [JsonIgnore]
        public HMIComponent HMIComponent { get; set; }

        [JsonIgnore]
        public PageMapping Page { get; set; }

        private ComponentMapping Global => Page != null && Page.IsVirtual
            ? Page.Template.Pages.FirstOrDefault(i => !i.IsVirtual && i.PageName == Page.HMIPage?.Name)?.Components.FirstOrDefault(i => i.ComponentName == ComponentName)
            : null;

        [JsonIgnore]
        public IEnumerable<ComponentPropertyBinding> GlobalPropertyBindings => Global?.PropertyBindings ?? new List<ComponentPropertyBinding>();

        [JsonIgnore]
        public IRole GlobalComponentRole => Global?.ComponentRole;

        [JsonIgnore]
        public string GlobalClickAction => Global?.ClickAction;
    }

    /// <summary>
    /// The binding of one property of a component ("txt", "val", "pco", "bco", "vis", "plot0"...).
    /// </summary>
    public class ComponentPropertyBinding
    {
        private DashboardBindingData binding = new DashboardBindingData();

        public string PropertyName { get; set; }

        /// <summary>
        /// Given with its target (the property's name and type: text for "txt", colour for the
        /// colour properties, bool for "vis", else number).
        /// </summary>
        public DashboardBindingData Binding
        {
            get
            {
                binding.TargetPropertyName = PropertyName;
                binding.TargetType = PropertyName == "txt" ? typeof(string)
                    : PropertyName == "vis" ? typeof(bool)
                    : PropertyName == "pco" || PropertyName == "bco" || PropertyName == "pco2" || PropertyName == "bco2" ? typeof(System.Drawing.Color)
                    : typeof(int);
                return binding;
            }
            set => binding = value ?? new DashboardBindingData();
        }
    }

    /// <summary>
    /// A page of the mapping that shows an HMI page with its own bindings.
    /// </summary>
    public class VirtualPage
    {
        public string PageName { get; set; }

        public string HMIPageName { get; set; }
    }

    /// <summary>
    /// A role that can be given to a kind of component (found by NextionMapping among the IRole types).
    /// </summary>
    public class RoleDefinition
    {
        public string Title { get; set; }

        public System.Type RoleType { get; set; }

        public NextionComponentType NextionComponentType { get; set; }
    }

    /// <summary>
    /// A touch area of the template, active on the pages listed.
    /// </summary>
    public class NextionHotspot
    {
        public string Action { get; set; }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public List<string> Pages { get; set; } = new List<string>();
    }
}
