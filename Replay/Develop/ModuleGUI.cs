using ModsTagLib.Unity.ModLayout;
using Replay._Core;

namespace Replay.Develop
{
    /// <summary>
    /// The developer tab, drawn in debug mode only: the version key the patches were chosen by, the
    /// detected game state, the recorder's state, and a garbage collection button.
    /// </summary>
    internal static class ModuleGUI
    {
        private const int NameSize = 24;

        internal static void Main()
        {
            Row("STR_FixedVersion", GlobalVar.STR_FixedVersion);
            Row("StateClass.Current", StateClass.Current.ToString());
            Row("Record.States", Record.Var.States.ToString());
            Row("Record.CachedStartTile", Record.Var.CachedStartTile.ToString());
            Row("Record.Tiles", (Record.Var.Tiles?.Count ?? 0).ToString());
            Row("Record.Keys", (Record.Var.Keys?.Count ?? 0).ToString());
            Row("Record.SaveWait", Record.Var.SaveWait.ToString());
            Row("Record.IsSave", Record.Var.IsSave.ToString());

            GUIL.BeginHorizontal();
            if (GUIL.Button("GC.Collect()"))
                Starter.instance.GarbageCollection();
            GUIL.Space();
            GUIL.EndHorizontal();
        }

        private static void Row(string name, string value)
        {
            GUIL.BeginHorizontal();
            GUIL.LabelChar(name, NameSize);
            GUIL.Label(value);
            GUIL.EndHorizontal();
        }
    }
}
