/*
 * Checks the two display callbacks. ShowText should put its text into a new active window with no
 * file and not executed, and ShowFile should open a temporary file's text in a new active window
 * named after that file.
 */
using System.IO;
using System.Linq;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;
using SqlAssist;
using Xunit;

public class OECommandTests {
	[Fact]
	public void ShowTextPutsItsTextIntoANewActiveQueryWindow() {
		new OECommand().ShowText("select 1", false);
		var window = QueryWindow.All.Last();
		Assert.Same(window, QueryWindow.Active);
		Assert.Equal("select 1", window.Text);
		Assert.Null(window.FileName);
		Assert.False(window.Executed);
	}

	[Fact]
	public void ShowFileOpensTheFilesTextInANewActiveDocument() {
		string file = Path.GetTempFileName();
		File.WriteAllText(file, "select 2");
		new OECommand().ShowFile(file);
		var window = QueryWindow.All.Last();
		Assert.Same(window, QueryWindow.Active);
		Assert.Equal("select 2", window.Text);
		Assert.Equal(file, window.FileName);
	}
}
