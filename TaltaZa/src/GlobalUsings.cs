global using System.Linq;
global using System.Diagnostics;
global using System.Diagnostics.CodeAnalysis;
