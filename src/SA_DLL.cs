/*
 * Connects managed code running inside SQL Server Management Studio's extension environment to a
 * native helper library loaded beside this assembly. SA_DLL looks up entry points in that library
 * through WIN.LoadProcAddr on every call. It forwards error text, license queries and
 * object-explorer commands to them. An object-explorer command travels as an OECommand, passed to
 * native code as a COM interface pointer. The command's getters expose the server, database,
 * schema, object, column, folder and connection string, and ShowText or ShowFile opens results in
 * the editor.
 */
using Microsoft.SqlServer.Management.UI.VSIntegration; 
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors; 
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer; 
using Microsoft.VisualStudio.Shell; 
using System; 
using System.Runtime.InteropServices; 
using System.Security; 
using System.Windows.Forms; 

namespace SqlAssist {  
	public static class SA_DLL {
		private delegate void LogErrorWProc([MarshalAs(UnmanagedType.LPWStr), In]string logText, int msgBox);
		private delegate int LicenseTypeProc();
		private delegate void ExecOECommandProc(IntPtr cmdPtr);
		/// <summary>
		/// Any failure, such as the library or entry point being unavailable, is swallowed, so
		/// reporting an error does not throw to the caller.
		/// </summary>
		private static void LogErrorW(string logText, int msgBox) {
			try {
				LogErrorWProc LogErrorW = WIN.LoadProcAddr<LogErrorWProc>("SqlAssistPrefs.dll", "LogErrorW");
				LogErrorW(logText, msgBox);
			} 
			catch { }
		}
		public static void LogError(Exception e, string ctx, string msg) {
			// Only the "Connect" context asks the native side for a message box (flag 1), and it
			// gets the short exception message instead of the full exception text.
			bool messageBox = ctx == "Connect";
			// Create message to show to user
			string text = "Context: " + ctx + "\n";
			if (e != null) {
				if (!messageBox)
					text += e.ToString();
				else 
					text +=  "Message: " + e.Message;
				// The extra text is appended only when it adds something: ctx "Load", e.Message
				// "timeout" and msg "retry" give "Context: Load\n" + e.ToString() + "\nretry".
				if (msg != "" && msg != e.Message)
					text += "\n" + msg;
			} 
			else
				text +=  "Message: " + msg;
			SA_DLL.LogErrorW(text, messageBox ? 1 : 0);
		}
		/// <summary>
		/// Passes the text without a context prefix and always with the message-box flag set.
		/// </summary>
		public static void LogError(string msg) {
			SA_DLL.LogErrorW(msg, 1);
		}
		/// <summary>
		/// Returns whatever integer the native entry reports; unlike logging, lookup or call
		/// failures reach the caller.
		/// </summary>
		public static int LicenseType() {
			LicenseTypeProc LicenseType = WIN.LoadProcAddr<LicenseTypeProc>("SqlAssistPrefs.dll", "LicenseType");
			return LicenseType();
		}
		public static void ExecOECommand(IntPtr cmdPtr) {
			ExecOECommandProc ExecOECommand = WIN.LoadProcAddr<ExecOECommandProc>("SqlAssistPrefs.dll", "ExecOECommand");
			ExecOECommand(cmdPtr);
		}
		public static void ExecOECommand(OECommand cmd) {
			// GetComInterfaceForObject adds a reference to the returned pointer, and the finally
			// block releases it, so the count stays balanced even if the native call throws.
			IntPtr cmdPtr = Marshal.GetComInterfaceForObject(cmd, typeof(IOECommand));
			try {
				SA_DLL.ExecOECommand(cmdPtr);
			}
			finally {
				Marshal.Release(cmdPtr);
			}
		}
	}
 
	public class OECommand : IOECommand {
		const int WM_COMMAND = 0x111;
		const int CMD_EXECUTE = 60922;
		public string Server;
		public string Database;
		public string Schema;
		public string dbObject;
		public string Column;
		public string Folder;
		public string ConnString;
		public int cmdId = 0;
		
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern int SendMessage(
			int hWnd, // handle to destination window
			int wMsg, // message
			int wParam, // first message parameter
			int lParam // second message parameter
		);
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern int GetFocus();
		
		public string GetConnection() {
			return ConnString;
		}
		/// <summary>
		/// Levels 0 to 5 map to server through folder; any other level yields an empty string
		/// rather than null.
		/// </summary>
		public string GetObjName(int level) {
			switch (level) {
			  case 0: return Server;
			  case 1: return Database;
			  case 2: return Schema;
			  case 3: return dbObject;
			  case 4: return Column;
			  case 5: return Folder;
			}
			return "";
		}
		public int GetCommand() {
			return cmdId;
		}
		public void ShowText(string text, bool exec) { 
			try {
				// The new blank SQL script becomes the active document, which the next line relies
				// on to find where to insert the text.
				ServiceCache.ScriptFactory.CreateNewBlankScript(ScriptType.Sql);
				EnvDTE.Document doc = ServiceCache.ExtensibilityModel.Application.ActiveDocument; 
				EnvDTE.TextDocument textDoc = (EnvDTE.TextDocument)doc.Object(null);
				textDoc.EndPoint.CreateEditPoint().Insert(text);
				doc.Activate();
				if (exec) {
					// Execution is requested by sending the CMD_EXECUTE command to whichever
					// window has keyboard focus, so the just-activated editor must hold focus at
					// this point.
					int focusHandle = GetFocus();
					SendMessage(focusHandle, WM_COMMAND, CMD_EXECUTE, 0); 
				}
			}
			catch (Exception e) {
				// Errors are shown to the user here and not rethrown, so callers see ShowText
				// return normally.
				MessageBox.Show("Failed creating document.\n" + e.ToString(), "SQL Assistant - Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		public void ShowFile(string filename) {
			ServiceCache.ExtensibilityModel.ItemOperations.OpenFile(filename, EnvDTE.Constants.vsViewKindCode);
		}
	} 
}
