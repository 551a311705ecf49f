/*
 * Turns an INI-style GLCD template file into a cached list of template items, then evaluates those
 * items into drawing commands on an LcdData. Execute clears the render list and walks the items in
 * file order. It evaluates each item's expressions and appends text, progress bars, rectangles and
 * lines, while offset, reset, variable, clear, return and map items change the drawing state.
 * Include sections become child parsers that share the caller's LcdData, DrawOffset and
 * context-variable dictionary, so offsets and variables flow between files. Parse rereads the file
 * only when its write time has advanced, and checks the disk at most once a second.
 */
using ACToolsUtilities.Serialisation;
using IniParser.Model;
using NCalc;
using SerialDash;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Shapes;

namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    /// <summary>
    /// Serves both as the root parser and, through Parent, as an included child; as an IOffsetItem
    /// its X and Y shift everything the included file draws.
    /// </summary>
    public class GLCDTemplateParser : TemplateParserBase<ITemplateItem>, IOffsetItem
    {
        /// <summary>
        /// Holds variables written by variable sections under keys "context.&lt;name&gt;". The same
        /// dictionary is passed to every included parser and is never cleared here, so values
        /// survive from one Execute call to the next.
        /// </summary>
        private Dictionary<string, object> ContextVars = new Dictionary<string, object>();

        public GLCDTemplateParser (string fileName, PluginManager manager)
            : base(manager) {
            this.FileName = fileName;
        }

        public ExpressionValue Visible { get; set; }
        public ExpressionValue X { get; set; }
        public ExpressionValue Y { get; set; }
        private string FileName { get; set; }

        /// <summary>
        /// Time of the last file check; Parse uses it to skip disk access when that check was less
        /// than 1000 ms ago.
        /// </summary>
        DateTime LastCheck;

        /// <summary>
        /// The parser whose include section created this one, or null for the root;
        /// IncludesAncestor walks this chain to stop include cycles.
        /// </summary>
        private GLCDTemplateParser Parent;

        /// <summary>
        /// Renders one frame: it starts from an empty render list and a fresh offset, then renders
        /// this file's items and any includes.
        /// </summary>
        public void Execute(LcdData lcd, PluginManager manager)
        {
            lcd.RenderData.Clear();
            ExecuteInternal(lcd, manager,new DrawOffset(), ContextVars);
        }

        protected void ExecuteInternal(LcdData lcd, PluginManager manager, DrawOffset offset, Dictionary<string, object> contextVars) {
            // Parse may return the cached list, so the file is not read on every frame.
            var items = Parse();
            // The shared dictionary is stored in ContextVariables before any of this file's
            // expressions are evaluated; an included parser does the same with the same
            // dictionary.
            ContextVariables = contextVars;
            foreach (var item in items)
            {
                // A VISIBLE expression at or below zero skips the item entirely, so it can also
                // make clear, include, return or variable sections conditional.
                if (ParseValueOrDefault(item.Visible, 1) > 0)
                {
                    if (IsSameType(item, typeof(TextItem))) { 
                        var ti = item as TextItem;

                        // Each coordinate goes through offset.X or offset.Y, so offset and include
                        // sections move the drawn item.
                        lcd.RenderData.Add(new LcdText() {
                            FontSize = (int)ParseValueOrDefault(ti.FontSize, 1),
                            X = offset.X((int)ParseValueOrDefault(ti.X, 0)),
                            Y = offset.Y((int)ParseValueOrDefault(ti.Y, 0)),
                            Color = (int)ParseValueOrDefault(ti.Color, 1),
                            Text = ParseValueOrDefault(ti.Text,""),
                            WordWrap = !(ParseValueOrDefault(ti.WordWrap, 0) <= 0),
                            Align = (int)ParseValueOrDefault(ti.Align, 1),
                            FontType = (int)ParseValueOrDefault(ti.FontType,0)
                        });
                    }
                    else if (IsSameType(item, typeof(ProgressBarItem)))
                    {
                        var pi = item as ProgressBarItem;

                        lcd.RenderData.Add(new LcdProgressBar() {
                            CornerRadius = (int)ParseValueOrDefault(pi.CornerRadius, 0),
                            X = offset.X((int)ParseValueOrDefault(pi.X, 0)),
                            Y = offset.Y((int)ParseValueOrDefault(pi.Y, 0)),
                            Color = (int)ParseValueOrDefault(pi.Color, 1),
                            Fill = ParseValueOrDefault(pi.Fill, 0) > 0,
                            Height = (int)ParseValueOrDefault(pi.Height, 1),
                            Width = (int)ParseValueOrDefault(pi.Width, 1),
                            MaxValue = ParseValueOrDefault(pi.MaxValue, 100),
                            MinValue = ParseValueOrDefault(pi.MinValue, 1),
                            Reverse = ParseValueOrDefault(pi.Reverse, 1) > 0,
                            Vertical = ParseValueOrDefault(pi.Vertical, 1) > 0,
                            Value = ParseValueOrDefault(pi.Value, 0)
                        });
                    }
                    else if (IsSameType(item, typeof(RectangleItem))) {
                        var ri = item as RectangleItem;
                        lcd.RenderData.Add(new LcdRectangle()
                        {
                            CornerRadius = (int)ParseValueOrDefault(ri.CornerRadius, 0),
                            X = offset.X((int)ParseValueOrDefault(ri.X, 0)),
                            Y = offset.Y((int)ParseValueOrDefault(ri.Y, 0)),
                            Color = (int)ParseValueOrDefault(ri.Color, 1),
                            Fill = ParseValueOrDefault(ri.Fill, 0) > 0,
                            Height = (int)ParseValueOrDefault(ri.Height, 1),
                            Width = (int)ParseValueOrDefault(ri.Width, 1)
                        });
                    }
                    else if (IsSameType(item, typeof(LineItem)))
                    {
                        var li = item as LineItem;
                        // Both end points go through the offset, so an offset moves the whole line
                        // rather than only its start.
                        lcd.RenderData.Add(new LcdLine() {
                            X1 = offset.X((int)ParseValueOrDefault(li.X, 0)),
                            Y1 = offset.Y((int)ParseValueOrDefault(li.Y, 0)),
                            Color = (int)ParseValueOrDefault(li.Color, 1),
                            X2 = offset.X((int)ParseValueOrDefault(li.X2, 1)),
                            Y2 = offset.Y((int)ParseValueOrDefault(li.Y2, 1))
                        });
                    }
                    else if (IsSameType(item, typeof(ClearItem)))
                    {
                        // Drops everything rendered so far in this frame, including items a parent
                        // file added before the include that holds this section.
                        lcd.RenderData.Clear();
                    }
                    else if (IsSameType(item, typeof(GLCDTemplateParser))) { 
                        // The include's X and Y are added to the shared offset for the child's
                        // items and subtracted again afterwards. Offset or reset sections inside
                        // the child change the same DrawOffset and are not undone by this
                        // subtraction.
                        var ti = item as IOffsetItem;
                        offset.XOffset += (int)ParseValueOrDefault(ti.X, 0);
                        offset.YOffset += (int)ParseValueOrDefault(ti.Y, 0);
                        var parser = item as GLCDTemplateParser;
                        // The child reads its own file through its own cache and writes into the
                        // same LcdData and context dictionary.
                        parser.ExecuteInternal(lcd, manager, offset, contextVars);
                        offset.XOffset -= (int)ParseValueOrDefault(ti.X, 0);
                        offset.YOffset -= (int)ParseValueOrDefault(ti.Y, 0);
                    }
                    else if (IsSameType(item, typeof(OffsetItem)))
                    {
                        var offsetItem = item as OffsetItem;
                        // Offsets accumulate: offset sections with X=10 and then X=5 move later
                        // items by 15 until a resetoffset section.
                        offset.XOffset += (int)ParseValueOrDefault(offsetItem.X, 0);
                        offset.YOffset += (int)ParseValueOrDefault(offsetItem.Y, 0);
                    }
                    else if (IsSameType(item, typeof(ResetOffsetItem)))
                    {
                        // Sets the offset back to zero outright, which also removes any shift
                        // added by an enclosing include.
                        offset.XOffset = 0;
                        offset.YOffset = 0;
                    }
                    else if (IsSameType(item, typeof(UpdateVariableItem))){
                        var updateVariableItem = item as UpdateVariableItem;
                        var name = ParseValueOrDefault(updateVariableItem.Name, "");
                        // Names are lowercased and prefixed, so NAME=Speed and NAME=speed both
                        // write the key "context.speed"; a later section overwrites an earlier
                        // one.
                        contextVars["context."+ name.ToLowerInvariant()] = ParseValue(updateVariableItem.Value);
                    }
                    else if (IsSameType(item, typeof(ReturnItem)))
                    {
                        // Stops only this file's remaining items; when this file is an include,
                        // the including file continues after the include section.
                        return;
                    }
                    else if (IsSameType(item, typeof(MapItem)))
                    {
                        var m = item as MapItem;
                        BuildMap(lcd, offset, m);
                    }
                }
            }
        }

        /// <summary>
        /// Delegates to MapItem.BuildMap, handing it this parser and the plugin manager.
        /// </summary>
        private void BuildMap(LcdData lcd, DrawOffset offset, MapItem mapItem)
        {
            mapItem.BuildMap(lcd, offset, this, PluginManager);
        }

        /// <summary>
        /// Compares full paths case-insensitively against this file and every parent. For a.ini
        /// including b.ini including a.ini, the parser for b.ini finds a.ini in its chain, so that
        /// include is skipped.
        /// </summary>
        private bool IncludesAncestor(string path)
        {
            var full = System.IO.Path.GetFullPath(path);
            for (var p = this; p != null; p = p.Parent)
            {
                if (string.Equals(System.IO.Path.GetFullPath(p.FileName), full, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private List<ITemplateItem> Parse()
        {
            // Within one second of the last check, the cached list is returned without touching
            // the disk.
            if (nfe != null)
            {
                if ((DateTime.Now - LastCheck).TotalMilliseconds < 1000)
                {
                    return nfe;
                }
            }

            LastCheck = DateTime.Now;
            // If the file does not exist, an empty list is cached, so nothing is drawn and the
            // file is looked for again after a second.
            if (!File.Exists(FileName))
            {
                nfe = new List<ITemplateItem>();
                return nfe;
            }

            // The list is rebuilt only when the write time is newer than the one last parsed;
            // otherwise the cached list stands.
            long lastWrite = File.GetLastWriteTime(FileName).Ticks;
            if (lastWrite > nfd)
            {
                nfd = lastWrite;
            }
            else
            {
                return nfe;
            }

            // A fresh list replaces the cache, so every item, child parsers included, is recreated
            // on each reparse.
            nfe = new List<ITemplateItem>();
            IniFileReader reader = new IniFileReader();
            // Keys are matched without regard to case and section names may repeat.
            reader.Parser.Configuration.AssigmentSpacer = "";
            reader.Parser.Configuration.CaseInsensitive = true;
            reader.Parser.Configuration.AllowDuplicateSections = true;

            foreach (var section in SafeDuplicateSectionReadFile(reader, FileName,"_").Sections)
            {
                // Section names without an underscore are ignored. The command is the part before
                // the first underscore, so [Text_Speed] becomes text.
                if (!section.SectionName.Contains("_"))
                {
                    continue;
                }

                var command = section.SectionName.Split('_')[0];

                // Unknown commands leave this null, and the section is then dropped below.
                ITemplateItem templateitem = null;
                switch (command.ToLower())
                {
                    case "text":
                        templateitem = new TextItem()
                        {
                            FontSize = GetValueOrDefault(section, "FONTSIZE", "1"),
                            FontType = GetValueOrDefault(section, "FONTTYPE", "0"),
                            Format = GetValueOrDefault(section, "FORMAT", ""),
                            Text = GetValueOrDefault(section, "TEXT", ""),
                            WordWrap = GetValueOrDefault(section, "WORDWRAP", "0"),
                            Align = GetValueOrDefault(section, "ALIGN", "")
                        };
                        break;
                    case "progressbar":
                        templateitem = new ProgressBarItem()
                        {
                            Height = GetValueOrDefault(section, "HEIGHT", "1"),
                            Width = GetValueOrDefault(section, "WIDTH", "1"),
                            Fill = GetValueOrDefault(section, "FILL", "1"),
                            CornerRadius = GetValueOrDefault(section, "CORNERRADIUS", "0"),
                            MinValue = GetValueOrDefault(section, "MINVALUE", "0"),
                            MaxValue = GetValueOrDefault(section, "MAXVALUE", "1000"),
                            Value = GetValueOrDefault(section, "VALUE", "0"),
                            Vertical = GetValueOrDefault(section, "VERTICAL", "0"),
                            Reverse = GetValueOrDefault(section, "REVERSE", "0")
                        };
                        break;
                    case "rectangle":
                        templateitem = new RectangleItem()
                        {
                            Height = GetValueOrDefault(section, "HEIGHT", "1"),
                            Width = GetValueOrDefault(section, "WIDTH", "1"),
                            Fill = GetValueOrDefault(section, "FILL", "1"),
                            CornerRadius = GetValueOrDefault(section, "CORNERRADIUS", "0"),
                        };
                        break;
                    case "line":
                        templateitem = new LineItem()
                        {
                            X2 = GetValueOrDefault(section, "X2", "0"),
                            Y2 = GetValueOrDefault(section, "Y2", "0")
                        };
                        break;
                    case "clearscreen":
                        templateitem = new ClearItem();
                        break;
                    case "offset":
                        templateitem = new OffsetItem();
                        break;
                    case "resetoffset":
                        templateitem = new ResetOffsetItem();
                        break;
                    case "include":
                        string filename = GetValueOrDefault(section, "FILENAME", "");
                        // FILENAME is resolved relative to the directory of the including file,
                        // and a target that does not exist is skipped without notice.
                        filename = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(FileName), filename);
                        if (!File.Exists(filename)) {
                            continue;
                        }
                        // A new child parser is created on every reparse, so its own file cache
                        // starts empty. An include that leads back to a file already in the chain is skipped.
                        if (IncludesAncestor(filename)) {
                            continue;
                        }
                        templateitem = new GLCDTemplateParser(filename, PluginManager) { Parent = this };
                        break;
                    case "variable":
                        templateitem = new UpdateVariableItem()
                        {
                          Name = GetValueOrDefault(section, "NAME", ""),
                          Value = GetValueOrDefault(section, "VALUE", "")
                        }; 
                        break;
                    case "return":
                        templateitem = new ReturnItem();
                        break;
                    case "map":
                        templateitem = new MapItem()
                        {
                            Height = GetValueOrDefault(section, "HEIGHT", "1"),
                            CenterX = GetValueOrDefault(section, "CENTERX", "0.5"),
                            CenterY = GetValueOrDefault(section, "CENTERY", "0.75"),
                            Width = GetValueOrDefault(section, "WIDTH", "1"),
                            Scale = GetValueOrDefault(section, "SCALE", "1"),
                            Density = GetValueOrDefault(section, "DENSITY", "2")
                        };
                        break;
                }
                
                if (templateitem != null) { 
                    // Properties shared by several item types are read after the switch: VISIBLE
                    // defaults to 1, X and Y to 0 for coordinate items, and COLOR to 1 for
                    // drawable items.
                    templateitem.Visible = GetValueOrDefault(section, "VISIBLE", "1");
                    if (templateitem is ICoordinatesItem){
                        (templateitem as ICoordinatesItem).X = GetValueOrDefault(section, "X", "0");
                        (templateitem as ICoordinatesItem).Y = GetValueOrDefault(section, "Y", "0");
                    }

                    if (templateitem is DrawableItem) { 
                        (templateitem as DrawableItem).Color = GetValueOrDefault(section, "COLOR", "1");
                    }

                    // Items keep file order, which is also the drawing order in ExecuteInternal.
                    nfe.Add(templateitem);
                }
            }
            return nfe;
        }
    }
}
