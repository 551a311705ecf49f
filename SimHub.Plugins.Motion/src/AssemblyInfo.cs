using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("SimHub.Plugins.Motion")]
[assembly: AssemblyDescription("Motion Plugin including MotionController and support hardware (Transducer array, vibration generator)")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("SimHub Elite Edition")]
[assembly: AssemblyProduct("SimHub.Plugins.Motion")]
[assembly: AssemblyCopyright("Motion Plugin" +
                             "\nCopyright © Sample Maker" +
                             "\nThank you for trying Motion Plugin. " +
                             "\nThis free community plugin is provided as-is and without warraty of any kind." +
                             "\nMotion Plugin may not be used in commercial activity without express written permission." +
                             "\nIf you are interested in a commercial use license please use contact details on http://www.sample-maker.example.")]
[assembly: AssemblyTrademark("SimHub.Plugins.Motion")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("f81c2991-54b8-4eee-b945-8fbd20f57846")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.8.3")]
[assembly: InternalsVisibleTo("r3eSdk")]
[assembly: InternalsVisibleTo("SimHub.Plugins.DataPluginDemo")]
[assembly: InternalsVisibleTo("SimHub.Tests")]
