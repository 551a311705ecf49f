/*
 * Reads a Nextion template, a JSON HMI structure, and an INI-style mapping file, then turns the
 * mapping sections into page roles, event- and condition-to-page bindings, virtual pages, touch
 * hotspots, click actions and per-component property mappings. Parse is the entry point. It caches
 * its result, checks the files at most once a second, and reloads only when either file's write
 * time is newer than the last load. Loading changes the shared HmiStruct in place by setting
 * flags, adding hotspots and adding cloned pages. RunningPages, IdlePages and CurrentModePages
 * read those flags afterwards, so they depend on Parse having run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ACToolsUtilities.Serialisation;
using IniParser.Model;
using NextionCommon.HMI;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using TaltaZa;

namespace SimHub.Plugins.OutputPlugins.Nextion
{
    public class TemplateContent : TemplateParserBase<NextionMappingGroup>
    {
        /// <summary>
        /// Both files must exist for Parse to load anything.
        /// </summary>
        public string TemplateFile { get; set; }
        public string Mappingfile { get; set; }

        /// <summary>
        /// Recomputed on every get from the IsInGame flags that Parse sets from the pagesroles
        /// section.
        /// </summary>
        public List<HMIPage> RunningPages
        {
            get {return HmiStruct.Pages.Where(i => i.IsInGame).ToList();}
        }
        
        /// <summary>
        /// Replaced from the template on each reload; the mapping sections then modify it in place.
        /// </summary>
        public HMIStruct HmiStruct { get; private set; }
        
        public List<HMIPage> IdlePages {
            get {return HmiStruct.Pages.Where(i => i.IsIdle).ToList();}
        }

        /// <summary>
        /// Picks the in-game pages while a game is running, and the idle pages otherwise.
        /// </summary>
        public List<HMIPage> CurrentModePages(PluginManager manager)
        {
            if (manager.LastData.GameRunning)
            {
                return RunningPages;
            }
            return IdlePages;
        }

        /// <summary>
        /// Ticks of the newer write time of the two files at the last load; 0 makes the next check
        /// reload.
        /// </summary>
        private long lastLoad = 0;

        /// <summary>
        /// The cached mapping groups returned between reloads.
        /// </summary>
        private List<NextionMappingGroup> result;

        public List<EventToPageBindingLegacy> EventPagesBindings { get; set; }
        /// <summary>
        /// Click actions keyed "effectivePageName.componentName"; a later click key for the same
        /// component replaces the earlier one.
        /// </summary>
        public Dictionary<string, string> ActionsMap { get; set; }
        
        public List<ConditionToPageBindingLegacy> ConditionPagesBindings { get; set; }

        #region Parsing

        /// <summary>
        /// Environment.TickCount at the last file check, used for the one-second throttle.
        /// </summary>
        private int LastCheck = 0;
        
        /// <summary>
        /// Loads an existing Nextion file
        /// </summary>
        public List<NextionMappingGroup> Parse()
        {
            // Within a second of the last check, the cached result is returned without touching
            // the disk.
            if (result != null && Environment.TickCount - LastCheck < 1000)
            {
                return result;
            }

            LastCheck = Environment.TickCount;
            // A missing template or mapping file yields an empty list, which is cached like any
            // other result.
            if (!File.Exists(TemplateFile))
            {
                result = new List<NextionMappingGroup>();
                return result;
            }

            if (!File.Exists(Mappingfile))
            {
                result = new List<NextionMappingGroup>();
                return result;
            }

            // A reload happens only when either file is newer than the last load; for example,
            // editing just the mapping file raises the maximum and triggers a reload.
            var ticks = Math.Max(File.GetLastWriteTime(TemplateFile).Ticks, File.GetLastWriteTime(Mappingfile).Ticks);

            if (ticks > lastLoad)
                lastLoad = ticks;
            else
                return result;

            Logging.Current.InfoFormat("Loading Nextion mapping data file {0}", TemplateFile);

            // These collections are replaced before the template is read, so a failed read leaves
            // them empty.
            ActionsMap = new Dictionary<string, string>();

            HmiStruct = JsonExtensions.FromJsonFile<HMIStruct>(TemplateFile);

            EventPagesBindings = new List<EventToPageBindingLegacy>();

            ConditionPagesBindings = new List<ConditionToPageBindingLegacy>();

            // An unreadable template resets lastLoad so the next check tries again; the cached
            // result field is left as it was.
            if (HmiStruct == null)
            {
                lastLoad = 0;
                return new List<NextionMappingGroup>();
            }

            result = new List<NextionMappingGroup>();
            
            var parser = new IniFileReader();
            // There is no spacer around "=", names are case-insensitive, and duplicate sections
            // are allowed because each eventtopagebinding, conditiontopagebinding or hotspot
            // section describes a single entry.
            parser.Parser.Configuration.AssigmentSpacer = "";
            parser.Parser.Configuration.CaseInsensitive = true;
            parser.Parser.Configuration.AllowDuplicateSections = true;

            // The "__#" marker passed here is the separator stripped from section names below, so
            // any suffix after it is ignored.
            var data = SafeDuplicateSectionReadFile(parser, Mappingfile, "__#");

            var missingComps = new List<string>();

            foreach (var section in data.Sections)
            {
                // Only section names that contain an underscore are processed; the others are
                // skipped without a warning.
                if (section.SectionName.Contains("_"))
                {
                    // For example, "Main.T0__#2" becomes "main.t0".
                    var fullName = section.SectionName.Split(new[] { "__#" }, StringSplitOptions.None)[0].ToLower();
                    if (fullName == "pagesroles" || fullName == "skippedpages")
                    {
                        // Each key is a page name and its value is a comma list; "main=ingame,
                        // idle" marks main as in-game and idle and clears skip, since all three
                        // flags are overwritten.
                        foreach (var role in section.Keys)
                        {
                            var page = HmiStruct.Pages.FirstOrDefault(i =>
                                i.EffectiveName.Equals(role.KeyName, StringComparison.InvariantCultureIgnoreCase));

                            var values = role.Value.Split(',').Select(i => i.Trim().ToLower()).ToList();
                            if (page != null)
                            {
                                page.IsSkipped = values.Contains("skip");
                                page.IsInGame = values.Contains("ingame");
                                page.IsIdle = values.Contains("idle");
                            }
                            else
                            {
                                Logging.Current.Warn($"Unable to find page {role.KeyName} for role attribution in nextion definition");    
                            }
                        }

                        continue;
                    }

                    if (fullName == "eventtopagebinding")
                    {
                        // A binding needs a known page. The event name is lower-cased, the
                        // duration defaults to 1000, and a duration that is not an integer drops
                        // the binding silently.
                        var pageName = this.GetValueOrDefault(section, "page", "");
                        var binded = HmiStruct.Pages.FirstOrDefault(i =>
                            i.EffectiveName.Equals(pageName, StringComparison.InvariantCultureIgnoreCase));

                        if (binded != null)
                        {
                            var evt = this.GetValueOrDefault(section, "event", "");
                            var duration = 1000;
                            if (int.TryParse(this.GetValueOrDefault(section, "duration", "1000"), out duration))
                            {
                                EventPagesBindings.Add(new EventToPageBindingLegacy(evt.ToLower(), binded, duration));
                            }
                        }
                        else
                        {
                            Logging.Current.Warn($"Unable to find binded page {pageName} in nextion definition");
                        }
                        continue;
                    }
                    
                    if (fullName == "conditiontopagebinding")
                    {
                        var pageName = this.GetValueOrDefault(section, "page", "");
                        var binded = HmiStruct.Pages.FirstOrDefault(i =>
                            i.EffectiveName.Equals(pageName, StringComparison.InvariantCultureIgnoreCase));

                        if (binded != null)
                        {
                            // Condition bindings default to a duration of 100 and need a non-blank
                            // condition; a non-integer duration drops the binding silently.
                            var condition = this.GetValueOrDefault(section, "condition", "");
                            if (!string.IsNullOrWhiteSpace(condition))
                            {
                                var duration = 100;
                                if (int.TryParse(this.GetValueOrDefault(section, "duration", "100"), out duration))
                                {
                                    ConditionPagesBindings.Add(new ConditionToPageBindingLegacy(condition, binded, duration));
                                }
                            }
                            else
                            {
                                Logging.Current.WarnFormat("Missing condition in conditiontopagebinding");
                            }
                        }
                        else
                        {
                            Logging.Current.Warn($"Unable to find binded page {pageName} in nextion definition");
                        }

                        continue;
                    }
                    
                    if (fullName == "virtualpages")
                    {
                        // Each key names a virtual page, and the first comma item of its value
                        // names the source page, matched on Name. The copy is appended to
                        // HmiStruct.Pages, so only sections read after this one can target it; an
                        // unknown source is skipped without a warning.
                        foreach (var role in section.Keys)
                        {
                            var name = role.KeyName.ToLower();
                            var virtualpagesource = role.Value.Split(',')[0];

                            var page = HmiStruct.Pages.FirstOrDefault(i =>
                                    i.Name.Equals(virtualpagesource, StringComparison.InvariantCultureIgnoreCase)
                                );

                            if (page != null)
                            {
                                var newpage = page.JsonClone();
                                newpage.VirtualName = name;
                                HmiStruct.Pages.Add(newpage);
                            }
                            
                        }

                        continue;
                    }
                    
                    if (fullName == "hotspot")
                    {
                        // The page key may list several pages; each one gets its own hotspot with
                        // the same action.
                        foreach (var pageName in GetValueOrDefault(section, "page", "").Split(',').Select(i =>  i.ToLower().Trim()))
                        {
                            var page = HmiStruct.Pages.FirstOrDefault(i =>
                                i.EffectiveName.Equals(pageName, StringComparison.InvariantCultureIgnoreCase));

                            if (page == null)
                            {
                                Logging.Current.Warn($"Unable to find page {pageName} in nextion definition to bind to hotspot");
                                continue;
                            }

                            // Values that fail to parse stay 0.
                            double x, y, w, h, rel;
                            double.TryParse(this.GetValueOrDefault(section, "x", "0"), out x);
                            double.TryParse(this.GetValueOrDefault(section, "y", "0"), out y);
                            double.TryParse(this.GetValueOrDefault(section, "w", "0"), out w);
                            double.TryParse(this.GetValueOrDefault(section, "h", "0"), out h);
                            double.TryParse(this.GetValueOrDefault(section, "relative", "0"), out rel);

                            // With relative >= 1, x, y, w and h are fractions of the screen, so
                            // x=0.25 on an 800-wide screen gives X=200; otherwise they are pixels,
                            // truncated to int.
                            var hs = !(rel >= 1)
                                ? new HMIHotSpot() { X = (int)x, Y = (int)y, H = (int)h, W = (int)w, Action = this.GetValueOrDefault(section, "action", "") }
                                : new HMIHotSpot()
                                {
                                    X = (int)(x * HmiStruct.Width),
                                    Y = (int)(y * HmiStruct.Height),
                                    H = (int)(h * HmiStruct.Height),
                                    W = (int)(w * HmiStruct.Width),
                                    Action = this.GetValueOrDefault(section, "action", "")
                                };
                            page.HotSpots.Add(hs);
                        }

                        continue;
                    }
                    
                    // The remaining sections are "page.component". Page "global" matches every
                    // page, so such a section adds one group for each page that holds the
                    // component.
                    if (fullName.Contains("."))
                    {
                        // Only the first two parts are used, so "main.t0.x" still targets t0 on
                        // main.
                        var items = fullName.Split('.');

                        var pageName = items[0];
                        var CompName = items[1];

                        var foundComp = false;
                        foreach (var page in HmiStruct.Pages)
                        {
                            if (page.Name.Equals(pageName, StringComparison.InvariantCultureIgnoreCase)
                                || page.VirtualName.Equals(pageName, StringComparison.InvariantCultureIgnoreCase)
                                || pageName.Equals("global", StringComparison.CurrentCultureIgnoreCase)
                            )
                            {
                                foreach (var component in page.Components)
                                {
                                    // Component names are compared case-insensitively, since the
                                    // section name has been lower-cased.
                                    if (component.Name != null && component.Name.Equals(CompName, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // A REFRESHDELAY that fails to parse leaves 0, which means
                                        // no throttling.
                                        double refreshdelay = 0;
                                        double.TryParse(
                                            this.GetValueOrDefault(section, "REFRESHDELAY", "0"), out refreshdelay);
                                        // ENABLED defaults to 1 and FORCEREFRESH to 0; both are
                                        // turned into expressions.
                                        var map = new NextionMappingGroup()
                                        {
                                            Visible =
                                                (ExpressionValue) this.GetValueOrDefault(section, "ENABLED", "1"),
                                            ForceRefresh = (ExpressionValue) this.GetValueOrDefault(section, "FORCEREFRESH", "0"),
                                            Component = component,
                                            Page = page,
                                            Global = pageName.Equals("global", StringComparison.CurrentCultureIgnoreCase)
                                        };

                                        foreach (var keyData in section.Keys)
                                        {
                                            // Keys are lower-cased so the switch matches them
                                            // whatever their case in the file.
                                            var key = keyData.KeyName.ToLower();
                                            switch (key)
                                            {
                                                // These numeric properties all share the integer
                                                // mapping.
                                                case "bco":
                                                case "pco":
                                                case "val":
                                                case "gdh":
                                                case "gdw":
                                                case "gdc":
                                                case "pic":
                                                case "xcen":
                                                case "ycen":
                                                case "font":
                                                case "bpic":
                                                case "ppic":
                                                case "picc":
                                                case "pco0":
                                                    map.Add(
                                                        new IntMapping()
                                                        {
                                                            PropertyName = key,
                                                            PropertyValue = (ExpressionValue) (keyData.Value ?? ""),
                                                            RefreshDelay = refreshdelay
                                                        });
                                                    break;
                                                case "txt":
                                                    map.Add(
                                                        new StringMapping()
                                                        {
                                                            PropertyName = key,
                                                            PropertyValue = (ExpressionValue) (keyData.Value ?? ""),
                                                            RefreshDelay = refreshdelay
                                                        });
                                                    break;
                                                // Waveforms take PLOTDELAY and get no refresh delay.
                                                case "plot":
                                                    map.Add(
                                                        new WaveFormMapping()
                                                        {
                                                            PlotDelay =
                                                                this.GetValueOrDefault(section, "PLOTDELAY", 0),
                                                            PropertyName = key,
                                                            PropertyValue = (ExpressionValue) (keyData.Value ?? ""),
                                                        });
                                                    break;
                                                // A vis key without a value shows the component.
                                                case "vis":
                                                    map.Add(new VisibilityMapping()
                                                    {
                                                        PropertyName = "vis",
                                                        PropertyValue = (ExpressionValue) (keyData.Value ?? "1"),
                                                        RefreshDelay = refreshdelay
                                                    });
                                                    break;
                                                case "click":
                                                    // Click actions go to ActionsMap instead of the
                                                    // group, keyed by the effective page name.
                                                    ActionsMap[
                                                            $"{page.EffectiveName}.{component.Name}"] =
                                                        keyData.Value;
                                                    break;
                                                // These settings were read above and are not
                                                // property mappings.
                                                case "enabled":
                                                case "forcerefresh":
                                                case "refreshdelay":
                                                case "plotdelay":
                                                    break;
                                                default:
                                                    Logging.Current.Warn($"Mapping for {fullName}, {key} is not supported");
                                                    break;
                                            }
                                        }

                                        // One group is added for each matching component on each
                                        // matching page.
                                        result.Add(map);
                                        foundComp = true;
                                    }
                                }
                            }
                        }

                        // Unmatched sections are collected and reported in one warning after the
                        // loop.
                        if (!foundComp)
                        {
                            missingComps.Add(fullName);
                        }
                    }
                    else
                    {
                        Logging.Current.WarnFormat("Section was not valid : {0} ", fullName);
                    }
                }
            }

            if (missingComps.Count > 0)
            {
                Logging.Current.WarnFormat("Nextion component(s) {0} not found in nextion definition", string.Join(", ", missingComps));
            }

            Logging.Current.InfoFormat("Nextion mapping data file {0} loaded", TemplateFile);

            return result;
        }
        #endregion
    }
}
