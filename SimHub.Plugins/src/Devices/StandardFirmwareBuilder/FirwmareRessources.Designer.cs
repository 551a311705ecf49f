namespace SimHub.Plugins.Devices.StandardFirmwareBuilder {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class FirwmareRessources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal FirwmareRessources() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SimHub.Plugins.Devices.StandardFirmwareBuilder.FirwmareRessources", typeof(FirwmareRessources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à #include &quot;hardware/HardwareSerial.h&quot;
        ///#include &lt;Arduino.h&gt;
        ///
        ///#include &quot;fastled.h&quot;
        ///
        ///#ifdef FASTLED_HAS_BLOCKLESS
        ///    #error &quot;Stop! Can&apos;t use a FastLED compiled for blockless for this example to work...&quot;
        ///#endif
        ///#define OPTIMIZED_VERSION
        ///#define WITH_LOGIC
        ///#define WITH_PWM_FANS
        ///
        ///
        ///#ifdef OPTIMIZED_VERSION
        ///#include &quot;optimized/strip.h&quot;
        ///#else
        ///#include &quot;strip.h&quot;
        ///#endif
        ///
        ///
        ///#define SERIAL_SPEED 115200
        ///
        ///
        ///#if defined(__AVR_ATmega32U4__) || defined(ARDUINO_CY_PIONEER)
        ///    #define HID_ENABLED
        ///    #define USB_EP_SIZE 64 
        ///#endif
        ///
        ///BUFFER_LENGTH_TYPE SERIAL_BUFFER_SIZE = 512;
        ///#define USB_BUFFER_SIZE 512
        ///#define SERIAL_BUF [le reste de la chaîne a été tronqué]&quot;;.
        /// </summary>
        internal static string DeviceTemplate {
            get {
                return ResourceManager.GetString("DeviceTemplate", resourceCulture);
            }
        }
    }
}
