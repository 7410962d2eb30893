/*
 * Wraps the user32 calls used to pass a string between windows through WM_COPYDATA, and to bring a
 * window to the foreground. SendMessage packs a Unicode string into a COPYDATASTRUCT for the
 * target window, and GetMessage unpacks it on the receiving side from a window procedure's message
 * and lParam.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace lorvaNia
{
	internal static class UnsafeNative
	{
		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct COPYDATASTRUCT
		{
			public IntPtr dwData;
			public int cbData;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string lpData;
		}
		public const int WM_COPYDATA = 0x004A;

		[DllImport("User32.dll", SetLastError = true)]
		static extern int SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

		/// <summary>
		/// Returns null for any message other than WM_COPYDATA, or when lParam cannot be read as a
		/// COPYDATASTRUCT.
		/// </summary>
		public static string GetMessage(int message, IntPtr lParam)
		{
			if (message != WM_COPYDATA) return null;
			COPYDATASTRUCT copyData;
			try { copyData = Marshal.PtrToStructure<COPYDATASTRUCT>(lParam); }
			catch
			{
				return null;
			}
			return copyData.lpData;
		}

		public static void SendMessage(IntPtr hwnd, string message)
		{
			// Unicode encoded
			byte[] sarr = Encoding.Unicode.GetBytes(message);

			int len = sarr.Length;
			COPYDATASTRUCT cds = new COPYDATASTRUCT();
			cds.dwData = IntPtr.Zero;
			cds.lpData = message;
			// The byte count includes the two-byte UTF-16 terminator; for "ab", GetBytes gives 4
			// bytes, so cbData is 6.
			cds.cbData = len + 2;
			if (SendMessage(hwnd, WM_COPYDATA, IntPtr.Zero, ref cds) != 0) throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
		}
	}
}
