/*
 * Checks what SA_DLL.LogError appends to SqlAssistPrefs.log beside the assembly, comparing only
 * the last entry. The bracketed flag is 1 for Connect and for a plain message, and 0 otherwise.
 * The other tests call through to the DLL itself, expecting LoadProcAddr to throw for a missing
 * export or DLL.
 */
using System;
using System.IO;
using SqlAssist;
using Xunit;

public class SA_DLLTests {
	static readonly string log = Path.Combine(Path.GetDirectoryName(typeof(SA_DLL).Assembly.Location), "SqlAssistPrefs.log");

	static void AssertLogged(string entry) {
		// Only the end of the log is compared, so entries left by earlier tests or runs do not
		// matter.
		Assert.EndsWith(entry + "\n", File.ReadAllText(log));
	}

	[Fact]
	public void ConnectShowsAMessageBoxWithOnlyTheExceptionsMessage() {
		var e = new InvalidOperationException("login failed");
		SA_DLL.LogError(e, "Connect", "");
		AssertLogged("[1] Context: Connect\nMessage: login failed");
		// Extra text equal to the exception's message is dropped rather than repeated, so this
		// gives the same entry as before.
		SA_DLL.LogError(e, "Connect", "login failed");
		AssertLogged("[1] Context: Connect\nMessage: login failed");
		SA_DLL.LogError(e, "Connect", "server ünïcode");
		AssertLogged("[1] Context: Connect\nMessage: login failed\nserver ünïcode");
	}

	[Fact]
	public void OtherContextsLogTheFullExceptionWithoutAMessageBox() {
		Exception e;
		// The exception is thrown and caught so that e.ToString(), which the entry must hold in
		// full, carries a stack trace.
		try {
			throw new InvalidOperationException("bad script");
		}
		catch (Exception thrown) {
			e = thrown;
		}
		SA_DLL.LogError(e, "Script", "while scripting");
		AssertLogged("[0] Context: Script\n" + e + "\nwhile scripting");
	}

	[Fact]
	public void WithoutAnExceptionTheMessageIsLogged() {
		SA_DLL.LogError(null, "Script", "nothing selected");
		AssertLogged("[0] Context: Script\nMessage: nothing selected");
		SA_DLL.LogError("plain message");
		AssertLogged("[1] plain message");
	}

	[Fact]
	public void LicenseTypeAnswersThroughTheDll() {
		Assert.Equal(0, SA_DLL.LicenseType());
	}

	delegate int Export();

	[Fact]
	public void AMissingExportOrDllSurfacesFromLoadProcAddr() {
		Assert.ThrowsAny<Exception>(() => WIN.LoadProcAddr<Export>("SqlAssistPrefs.dll", "NoSuchExport"));
		Assert.ThrowsAny<Exception>(() => WIN.LoadProcAddr<Export>("NoSuch.dll", "LicenseType"));
	}

	[Fact]
	public void AKeptModuleHandleStillFindsItsExports() {
		// Loads SqlAssistPrefs.dll before its module handle is looked up below.
		SA_DLL.LicenseType();
		// Stored, as a caller keeps it, so that only the handle's declared width survives
		var modules = new[] { WIN.GetModuleHandle("SqlAssistPrefs.dll") };
		Assert.NotEqual(IntPtr.Zero, WIN.GetProcAddress(modules[0], "LicenseType"));
	}
}
