/*
 * Each test runs SA_DLL.ExecOECommand for the Orders table of srv.Sales.dbo and checks the query
 * window it leaves. Command 1 should show the script without executing it, command 2 should
 * execute it, and command 3 should open it from a .sql file. The last test checks that GetObjName
 * gives the folder at level 5 and an empty string above that or below 0.
 */
using System.Linq;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;
using SqlAssist;
using Xunit;

public class ExecOECommandTests {
	const string Script = "-- connection: Server=(local);Integrated Security=true\n-- object: srv.Sales.dbo.Orders\n";

	/// <summary>
	/// Fails unless the command added exactly one window and made it the active one, so a command
	/// that opens none or several is caught here.
	/// </summary>
	static QueryWindow Exec(int cmdId) {
		int before = QueryWindow.All.Count;
		SA_DLL.ExecOECommand(new OECommand {
			cmdId = cmdId, ConnString = "Server=(local);Integrated Security=true",
			Server = "srv", Database = "Sales", Schema = "dbo", dbObject = "Orders", Column = ""
		});
		Assert.Equal(before + 1, QueryWindow.All.Count);
		Assert.Same(QueryWindow.All.Last(), QueryWindow.Active);
		return QueryWindow.Active;
	}

	[Fact]
	public void ShowCommandOpensTheScriptWithoutExecutingIt() {
		var window = Exec(1);
		Assert.Equal("-- command 1\n" + Script, window.Text);
		Assert.Null(window.FileName);
		Assert.False(window.Executed);
	}

	[Fact]
	public void ExecuteCommandExecutesTheNewWindowAndNotAnEarlierOne() {
		var earlier = Exec(1);
		var window = Exec(2);
		Assert.Equal("-- command 2\n" + Script, window.Text);
		Assert.True(window.Executed);
		Assert.False(earlier.Executed);
	}

	[Fact]
	public void FileCommandOpensTheScriptFromAFile() {
		var window = Exec(3);
		Assert.Equal("-- command 3\n" + Script, window.Text);
		Assert.EndsWith(".sql", window.FileName);
		Assert.False(window.Executed);
	}

	[Fact]
	public void ObjNamePastTheFolderLevelIsEmpty() {
		var cmd = new OECommand { Server = "srv", Folder = "Tables" };
		Assert.Equal("Tables", cmd.GetObjName(5));
		Assert.Equal("", cmd.GetObjName(6));
		Assert.Equal("", cmd.GetObjName(-1));
	}
}
