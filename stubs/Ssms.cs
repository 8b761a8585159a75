// Stand-in for SQL Server Management Studio (SSMS): the parts of its SqlWorkbench.Interfaces
// assembly and of its EnvDTE automation that the add-in calls, over query windows kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;
using Members = System.Collections.Generic.Dictionary<string, System.Func<object[], object>>;

namespace Microsoft.SqlServer.Management.UI.VSIntegration {
	public static class ServiceCache {
		public static readonly ScriptFactory ScriptFactory = new ScriptFactory();
		public static readonly EnvDTE.DTE ExtensibilityModel = Automation.Make<EnvDTE.DTE>(new Members {
			["get_Application"] = a => ExtensibilityModel,
			["get_ActiveDocument"] = a => QueryWindow.Active?.Document,
			["get_ItemOperations"] = a => Automation.Make<EnvDTE.ItemOperations>(new Members {
				["OpenFile"] = b => {
					new QueryWindow(File.ReadAllText((string)b[0]), (string)b[0]).Activate();
					// Gives null, while EnvDTE's ItemOperations.OpenFile returns the Window it
					// opened.
					return null;
				}
			})
		});
	}

	/// <summary>
	/// An object of an automation interface that answers only the members given.
	/// </summary>
	class Automation : RealProxy {
		readonly Members members;

		Automation(Type type, Members members) : base(type) {
			this.members = members;
		}

		public static T Make<T>(Members members) {
			return (T)new Automation(typeof(T), members).GetTransparentProxy();
		}

		public override IMessage Invoke(IMessage msg) {
			var call = (IMethodCallMessage)msg;
			try {
				// A member missing from the dictionary throws NotImplementedException back to the
				// caller, whereas the real EnvDTE objects implement their interfaces' members.
				if (!members.TryGetValue(call.MethodName, out var answer))
					throw new NotImplementedException(call.MethodName);
				return new ReturnMessage(answer(call.InArgs), null, 0, call.LogicalCallContext, call);
			}
			catch (Exception e) {
				return new ReturnMessage(e, call);
			}
		}
	}
}

namespace Microsoft.SqlServer.Management.UI.VSIntegration.Editors {
	public enum ScriptType {
		Sql
	}

	public class ScriptFactory {
		public void CreateNewBlankScript(ScriptType type) {
			new QueryWindow("", null).Activate();
		}
	}

	/// <summary>
	/// A query window: its text, the file it was opened from and whether it was executed.
	/// </summary>
	public class QueryWindow {
		const int GWLP_WNDPROC = -4;
		const int WM_COMMAND = 0x111;
		const int CMD_EXECUTE = 60922;
		delegate int WndProc(int hWnd, int msg, int wParam, int lParam);
		static readonly WndProc procedure = Procedure;
		public static readonly List<QueryWindow> All = new List<QueryWindow>();
		public static QueryWindow Active;
		public string Text;
		public readonly string FileName;
		public bool Executed;
		readonly int handle;
		internal readonly EnvDTE.Document Document;

		[DllImport("user32.dll")]
		static extern IntPtr SetWindowLongPtr(int hWnd, int nIndex, WndProc proc);
		[DllImport("user32.dll")]
		static extern int SetFocus(int hWnd);

		internal QueryWindow(string text, string fileName) {
			Text = text;
			FileName = fileName;
			All.Add(this);
			handle = All.Count;
			SetWindowLongPtr(handle, GWLP_WNDPROC, procedure);
			var textDocument = Automation.Make<EnvDTE.TextDocument>(new Members {
				["get_EndPoint"] = a => Automation.Make<EnvDTE.TextPoint>(new Members {
					["CreateEditPoint"] = b => Automation.Make<EnvDTE.EditPoint>(new Members {
						["Insert"] = c => {
							Text += (string)c[0];
							return null;
						}
					})
				})
			});
			// Object returns the text document whatever model kind is passed, while EnvDTE's
			// Document.Object returns the object for the kind asked for.
			Document = Automation.Make<EnvDTE.Document>(new Members {
				["Object"] = a => textDocument,
				["Activate"] = a => {
					Activate();
					return null;
				}
			});
		}

		internal void Activate() {
			Active = this;
			SetFocus(handle);
		}

		static int Procedure(int hWnd, int msg, int wParam, int lParam) {
			if (msg == WM_COMMAND && wParam == CMD_EXECUTE)
				All[hWnd - 1].Executed = true;
			return 0;
		}
	}
}

namespace Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer {
	// The add-in imports this namespace and uses nothing from it.
	class Unused {
	}
}
