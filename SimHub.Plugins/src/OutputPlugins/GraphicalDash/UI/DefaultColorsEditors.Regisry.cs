namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    // The default colours editors the device registries of Devices/Regisry name; their pictures of the LEDs are not in the repo.
    public class DefaultColorsEditor3DRapRoger : DefaultColorsEditorPlain { }
    /// <summary>
    /// Each class exists so that a device can name its own editor, and all behave as
    /// DefaultColorsEditorPlain. Keep the names as they stand, because the device registries name
    /// these classes. A new device that needs its own editor name gets one more empty subclass
    /// here.
    /// </summary>
    public class DefaultColorsEditor3DRapVota : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorAcelithAceOneButtonPlate : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorAcelithGTPhenom : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorAcelithGTPhenomPro : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorBasePerformanceSimulatorsFW1 : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorBasePerformanceSimulatorsFW1R : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorBasePerformanceSimulatorsKDU1S : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorMelnoVioAlpha : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorMelnoVioControlCenter : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorMelnoVioOmegaPROV2 : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorPXNWCSR2 : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorPXNWGTL : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorSimCoreRD98 : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorSimProGTNeo : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorSimProMark300 : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorSimagicValkyrieSteeringWheel : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorTorveNorMP2x : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorTorveNorUNIFLEXELITEX : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorTorveNorVezzaCore : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorTorveNorVezzaUltra : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorTorveNorVezzaUltraV2 : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorTorveNorZSLMPPRO : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorVRSR295SteeringWheel : DefaultColorsEditorPlain { }
    public class DefaultColorsEditorsimCoreIndy : DefaultColorsEditorPlain { }
}
