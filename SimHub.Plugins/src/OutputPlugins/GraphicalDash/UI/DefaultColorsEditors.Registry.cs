/*
 * Each class here is DefaultColorsEditorPlain under its own type name and adds or overrides
 * nothing, so every one shows one marker per LED, numbered from 1, in the order of the LED
 * settings list.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    // Default colour editors the device registries name; their LED pictures are not in the repo, so each is the plain editor.
    public class DefaultColorsEditorBravitiaMayaris2 : DefaultColorsEditorPlain { }
    /// <summary>
    /// SetContext reads defaultcolors at each LED's index, so for any of these editors the colour
    /// array must be at least as long as the LED list passed with it.
    /// </summary>
    public class DefaultColorsEditorDeltaEVO : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorDeltaEVONS : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorDeltaEVOXN : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorEsportsimGTWIllumina : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorEsportsimGTWNeat : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorEsportsimGTWUltra : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorMuricoRaidenX : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorP1SIMP1EauRougeEVORGB : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorSimRepP9XX : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorVNMGTWheel : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorVNMWheelButtonPlate : DefaultColorsEditorPlain { }
}
