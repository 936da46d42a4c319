using System;
using System.Runtime.InteropServices;

namespace com.Jallalia
{
	/// <summary>
	/// The user32 calls that the bridges make on the players' main windows.
	/// </summary>
	public class NativeWindows
	{
		public const uint WM_CLOSE = 0x10;

		public enum ShowWindowCommands
		{
			ShowMinNoActive = 7
		}

		[DllImport("user32.dll")]
		public static extern IntPtr FindWindow(string className, string windowName);

		[DllImport("user32.dll")]
		public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

		[DllImport("user32.dll")]
		public static extern bool PostMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);
	}
}
