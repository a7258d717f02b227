// Stand-in for the host game's level editor types: the editor's tabs, key modifiers and keyboard shortcuts.
using UnityEngine;

namespace ADOFAI.Editor
{
    public enum KeyModifier
    {
        None
    }
}

namespace ADOFAI.Editor.Actions
{
    public enum EditorTabKey
    {
        Testing
    }
}

namespace ADOFAI.EditorConstants
{
    /// <summary>A keyboard shortcut of an editor tab: an action run by a key (or its alternative) with a modifier.</summary>
    public class EditorKeyShortcut
    {
        public readonly string action;
        public readonly KeyCode key;
        public readonly KeyCode altKey;
        public readonly bool inPlayMode;
        public readonly bool inEditMode;
        public readonly bool repeats;
        public readonly ADOFAI.Editor.KeyModifier modifier;
        public readonly bool enabled;

        public EditorKeyShortcut(string action, KeyCode key, KeyCode altKey, bool inPlayMode, bool inEditMode, bool repeats,
            ADOFAI.Editor.KeyModifier modifier, bool enabled)
        {
            this.action = action;
            this.key = key;
            this.altKey = altKey;
            this.inPlayMode = inPlayMode;
            this.inEditMode = inEditMode;
            this.repeats = repeats;
            this.modifier = modifier;
            this.enabled = enabled;
        }
    }
}
