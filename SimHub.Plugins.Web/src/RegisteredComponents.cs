/*
 * Collects per-frame property changes for dashboard objects, keyed by object id. SetFrameValue
 * routes each change by property name into a dedicated dictionary or into the ToShow and ToHide
 * lists. Any other property goes into FrameResult, with brushes first turned into JSON through
 * BrushWrapper. Only ToShow and ToHide are locked while they are updated.
 */
using Newtonsoft.Json.Linq;

using SimHub.Plugins.OutputPlugins.EditorControls;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

using TaltaZa.Extensions;

namespace SimHub.Plugins.Web;
public class RegisteredComponents {
    public Dictionary<string, EditorModel> Editors { get; internal set; } = new();

    public EditorModel MainEditor { get; set; }

    public Dictionary<string, RegisteredComponentMetadata> AllComponents = [];

    public Dictionary<string, Dictionary<string, object>> FrameResult = new Dictionary<string, Dictionary<string, object>>(100);
    public Dictionary<string, string> SetText = new Dictionary<string, string>(100);
    public Dictionary<string, object> SetBackgroundColor = new Dictionary<string, object>(100);
    public Dictionary<string, object> SetTextColor = new Dictionary<string, object>(100);
    public Dictionary<string, int> SetRepetitions = new Dictionary<string, int>(4);
    public Dictionary<string, WidgetChange> SetWidget = new Dictionary<string, WidgetChange>(4);

    public List<string> ChangedScreens { get; } = new List<string>(); // don't sent the screen but string name instead
    public List<string> ChangedVisibleOverlays { get; } = new List<string>();

    public List<string> ToShow = [], ToHide = [];

    /// <summary>
    /// Property names are checked in a fixed order and the first match returns. Repetitions must
    /// carry a boxed int and VisibleEx a boxed bool, or the cast throws InvalidCastException.
    /// </summary>
    public void SetFrameValue(string objectId, string propName, object value) {
        //for the container
        if (propName == "Repetitions") {
            this.SetRepetitions[objectId] = (int)value;
            return;
        }

        if (propName == "VisibleEx") {
            lock (this.ToShow) {
                lock (this.ToHide) {
                    // Example: a true value for "a" appends "a" to ToShow and removes every "a"
                    // from ToHide, so after this call the id sits in only one list. Repeated shows
                    // can leave duplicates in ToShow.
                    if ((bool)value) {
                        this.ToShow.Add(objectId);
                        this.ToHide.RemoveAll(id => id == objectId);
                    } else {
                        this.ToHide.Add(objectId);
                        this.ToShow.RemoveAll(id => id == objectId);
                    }
                }
            }
            return;
        }

        if (propName == nameof(TextItem.TextColor)) {
            this.SetTextColor[objectId] = value;
            return;
        }
        if (propName == nameof(DrawableItem.BackgroundColor)) {

            this.SetBackgroundColor[objectId] = value;
            return;
        }

        if (propName == "Text") {
            // A value that is not a string is stored as null.
            this.SetText[objectId] = value as string;
            return;
        }

        if (value is Brush brush) {
            // Wrapping the brush makes its Color property go through BrushJsonConverter, and only
            // the resulting "Color" token is kept.
            this.FrameResult.GetOrAdd(objectId, () => new())[propName] = JToken.FromObject(new BrushWrapper { Color = brush })["Color"];
            return;
        }

        // A later value for the same object and property overwrites the earlier one.
        this.FrameResult.GetOrAdd(objectId, () => new())[propName] = value;
    }
}

public class BrushWrapper {
    [Newtonsoft.Json.JsonConverter(typeof(BrushJsonConverter))]
    [System.ComponentModel.Editor(typeof(BrushEditor), typeof(BrushEditor))]
    public System.Windows.Media.Brush Color { get; set; } = Brushes.Red;
}

public class WidgetChange {
    public string FileName { get; set; }
}

public class RegisteredTemplate {
    public string TemplateInstanceUid { get; set; }
    public string Path { get; set; }

}
