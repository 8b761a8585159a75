/*
 * Turns exported functions of a native library into typed managed delegates, using kernel32 to
 * find or load the module and to look up the symbol.
 */
using System.Reflection;
using System; 
using System.IO; 
using System.Text; 
using System.Runtime.InteropServices; 
using System.Security; 

namespace SqlAssist
{ 
	/// <summary>
	/// Thin kernel32 bindings; module handles are kept as IntPtr, matching the signatures below.
	/// </summary>
	public static class WIN {
		[DllImport("kernel32.dll", EntryPoint = "GetModuleHandle")]
		public static extern IntPtr GetModuleHandle(string lpModuleName); 

		[DllImport("kernel32.dll", EntryPoint = "GetModuleFileName", SetLastError = true)]
		[SuppressUnmanagedCodeSecurity]
		public static extern uint GetModuleFileName([In] IntPtr hModule, [Out] StringBuilder lpFilename, [In][MarshalAs(UnmanagedType.U4)] int nSize);
		
		[DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
		public static extern IntPtr LoadLibrary(string dllName);
		
		[DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
		public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

		public static T LoadProcAddr<T>(string dllName, string procName) where T : class {
			// Check if dll is already loaded into process
			IntPtr hModule = WIN.GetModuleHandle(dllName);
			// A library that is not yet in the process is loaded by full path from the folder of
			// the executing assembly, so the DLL has to ship beside this assembly.
			if (hModule == IntPtr.Zero) {
				string dir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
				string dllPath = Path.Combine(dir, dllName);      
				hModule = WIN.LoadLibrary(dllPath); 
			}
			// The whole lookup runs again on every call. T must be a delegate type whose signature
			// matches the export, because the cast only checks the managed type.
			return Marshal.GetDelegateForFunctionPointer(WIN.GetProcAddress(hModule, procName), typeof(T)) as T;
		}
	}  
}
