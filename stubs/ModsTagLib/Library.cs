// Stand-in for ModsTagLib, the mod author's helper library (not served): assembly version.
using System.Reflection;

// Starter.CheckLibVersion compares against this.
[assembly: AssemblyVersion("2.5.1.0")]
