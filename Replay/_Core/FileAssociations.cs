/*
 * Writes and removes per-user shell file associations under HKEY_CURRENT_USER\Software\Classes.
 * The extension key's default value names a ProgID key, which holds the description, the open
 * command and the icon. SetAssociation reports whether any of the four default values changed.
 */
using Microsoft.Win32;

namespace Replay._Core
{
    public class FileAssociations
    {
		public static bool SetAssociation(string extension, string progId, string fileTypeDescription, string applicationFilePath, string iconPath)
		{
			bool changed = false;
			changed |= SetKeyDefaultValue("Software\\Classes\\" + extension, progId);
			changed |= SetKeyDefaultValue("Software\\Classes\\" + progId, fileTypeDescription);
			changed |= SetKeyDefaultValue("Software\\Classes\\" + progId + "\\shell\\open\\command", "\"" + applicationFilePath + "\" \"%1\"");
			changed |= SetKeyDefaultValue("Software\\Classes\\" + progId + "\\DefaultIcon", "\"" + iconPath + "\"");
			return changed;
		}

		public static void RemoveAssociation(string extension, string progId)
		{
			Registry.CurrentUser.DeleteSubKeyTree("Software\\Classes\\" + extension, false);
			Registry.CurrentUser.DeleteSubKeyTree("Software\\Classes\\" + progId, false);
		}

		private static bool SetKeyDefaultValue(string keyPath, string value)
		{
			using (var key = Registry.CurrentUser.CreateSubKey(keyPath))
			{
				// The value is written only when the stored default differs, so repeating a call
				// with the same values returns false.
				if (key.GetValue(null) as string != value)
				{
					key.SetValue(null, value);
					return true;
				}
			}
			return false;
		}
	}
}
