// Stand-in for ModsTagLib, the mod author's helper library (not served): assembly version and the
// namespaces the mod imports without using anything from them.
using System.Reflection;

// Starter.CheckLibVersion compares against this.
[assembly: AssemblyVersion("2.5.1.0")]

namespace ModsTagLib.Menu { internal static class NamespaceMarker { } }
namespace ModsTagLib.Misc { internal static class NamespaceMarker { } }
namespace ModsTagLib.Sharp { internal static class NamespaceMarker { } }
namespace ModsTagLib.NewtonsoftJson { internal static class NamespaceMarker { } }
namespace ModsTagLib.Win32API { internal static class NamespaceMarker { } }
