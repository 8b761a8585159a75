using System.Runtime.InteropServices;

namespace SqlAssist {
	/// <summary>
	/// The Object Explorer command as SqlAssistPrefs.dll calls it back, through fixed vtable slots.
	/// </summary>
	[ComVisible(true)]
	[Guid("5B0E6A3C-2F7D-4E8B-9C1A-7D3F4B6E8A21")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IOECommand {
		string GetConnection();
		string GetObjName(int level);
		int GetCommand();
		void ShowText(string text, bool exec);
		void ShowFile(string filename);
	}
}
