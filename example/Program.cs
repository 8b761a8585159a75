using System;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;
using SqlAssist;

// Does SSMS's part for one Object Explorer command: makes the command for the selected node,
// hands it to SqlAssistPrefs.dll and prints the query windows that result.
static class Program {
	static int Main(string[] args) {
		if (args.Length < 3 || !int.TryParse(args[0], out int cmdId)) {
			Console.Error.WriteLine("usage: Example.exe <command id> <connection string> <server> [database] [schema] [object] [column] [folder]");
			return 2;
		}
		string Arg(int i) => i < args.Length ? args[i] : "";
		SA_DLL.ExecOECommand(new OECommand {
			cmdId = cmdId, ConnString = args[1], Server = Arg(2), Database = Arg(3),
			Schema = Arg(4), dbObject = Arg(5), Column = Arg(6), Folder = Arg(7)
		});
		foreach (var window in QueryWindow.All)
			Console.WriteLine("query window from {0}, {1}:\n{2}", window.FileName ?? "no file",
				window.Executed ? "executed" : "not executed", window.Text);
		return 0;
	}
}
