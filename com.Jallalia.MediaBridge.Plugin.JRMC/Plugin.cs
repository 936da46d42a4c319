/*
 * Connects the bridge to the player's automation interface. Initialize first tries a running
 * player found by its main window, and otherwise starts a new hidden one. Uninitialize releases
 * the COM object and closes the window only when this plugin launched the player. PluginInstance
 * reads JRMC in its constructor, so Initialize must run before CreateInstance.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using MediaJukebox;

namespace com.Jallalia.MediaBridge.Plugin.JRMC
{
	/// <summary>
	/// JRMC access plugin
	/// </summary>
	public class Plugin : MBBridge
	{
		const int SW_SHOWMINNOACTIVE=7;

		MJAutomation jrmc=null;
		IntPtr hwndToClose=IntPtr.Zero;

		public MJAutomation JRMC
		{
			get
			{
				return jrmc;
			}
		}

		#region MBBridge Members

		public void RefreshCache()
		{
		}

		public bool UseCache
		{
			get
			{
				return false;
			}
		}

		public bool Initialize(Form parent)
		{
			IntPtr hwnd=NativeWindows.FindWindow("MJFrame",null);

			if (hwnd!=IntPtr.Zero)
			{
				try
				{
					jrmc=(MJAutomation)Marshal.GetActiveObject("MediaJukebox Application");
				}
				catch (Exception e)
				{
					Trace.WriteLine(e.Message);
				}
			}

			if (jrmc==null)
			{
				try
				{
					jrmc=new MJAutomationClass();
					jrmc.ShowProgram((int) MJShowProgram.Hide);
				}
				catch (Exception e)
				{
					Trace.WriteLine("Error creating JRMC instance : "+e.Message+e.StackTrace);
					MessageBox.Show("There was a problem creating the jrmc instance : "+e.Message+e.StackTrace);
					throw e;
				}
				int delay=0;
				int maxdelay=20;
				if (hwnd==IntPtr.Zero)
				{
					hwnd=NativeWindows.FindWindow("MJFrame",null);
					// Polls up to 20 times at 250 ms, about five seconds, for the new window, then
					// waits one more second before acting on it.
					while (hwnd==IntPtr.Zero&&delay++<maxdelay)
					{
						Thread.Sleep(250);
						hwnd=NativeWindows.FindWindow("MJFrame",null);
					}
					Thread.Sleep(1000);

					if(hwnd!=IntPtr.Zero)
					{
						// Recorded only on this launch path, so a window that was found before
						// startup is never closed by Uninitialize.
						hwndToClose=hwnd;
						if (CachingPlugin.ShouldHidePlayer)
						{
							NativeWindows.ShowWindowAsync(hwnd,SW_SHOWMINNOACTIVE);
						}
					}
				}

				return true;
			}
			return true;
		}

		public void Uninitialize()
		{
			if(jrmc!=null)
			{
				// ReleaseComObject returns the remaining reference count, so the loop repeats
				// until it reaches zero.
				int cnt=Marshal.ReleaseComObject(jrmc);
				while(cnt>0)
				{
					cnt=Marshal.ReleaseComObject(jrmc);
				}

				if(hwndToClose!=IntPtr.Zero)
				{
					NativeWindows.PostMessage(hwndToClose,NativeWindows.WM_CLOSE,UIntPtr.Zero,(IntPtr) 0);
				}

				jrmc=null;
			}
		}

		public MBInstance CreateInstance()
		{
			return new PluginInstance(this);
		}

		public string Name
		{
			get
			{
				return "J. River Media Center";
			}
		}

		#endregion
	}
}
