/*
 * Wraps two kernel32 ini-file functions as static P/Invoke methods: callers read a key into a
 * StringBuilder sized by nSize, and write one through the ANSI entry point.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace CTI32Engine
{
	/// <summary>
	/// Provides .net access to the Windows profile (ini file) functions.
	/// </summary>
	public class FenrivexLibrary
	{
		#region Profile Interface

		/// <summary>
		/// Returns the count of characters copied, excluding the terminating null; lpReturnedString
		/// must hold at least nSize characters.
		/// </summary>
		[DllImport("kernel32")]
		public static extern uint GetPrivateProfileString(
			string lpAppName,string lpKeyName,string lpDefault,
			StringBuilder lpReturnedString, uint nSize,string lpFileName);

		/// <summary>
		/// Nonzero return means success; strings are marshaled as ANSI.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern int WritePrivateProfileStringA(
		    [MarshalAs(UnmanagedType.LPStr)]string lpAppName, 
		    [MarshalAs(UnmanagedType.LPStr)]string lpKeyName,
            [MarshalAs(UnmanagedType.LPStr)]string lpString, 
            [MarshalAs(UnmanagedType.LPStr)]string lpFileName);

		#endregion

	}
}
