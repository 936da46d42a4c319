/*
 * Connects the plugin to a media player and hands that connection to the rest of the plugin.
 * Initialize obtains the player object through a native export and keeps it, along with its media
 * collection, in fields. CreateInstance and GetItemsToCache both read those fields, so Initialize
 * must have succeeded before either is called. GetItemsToCache supplies the base class with every
 * audio item from the collection. Uninitialize posts WM_CLOSE to the player window only when
 * Initialize stored a handle for it.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using com.Jallalia;
using com.Jallalia.MediaBridge.Plugin;

namespace com.Jallalia.MediaBridge.Plugin.WMP
{
	public class Plugin : CachingPlugin
	{
		/// <summary>
		/// Stays IntPtr.Zero unless Initialize stores the player window here; Uninitialize closes
		/// only a non-zero handle.
		/// </summary>
		private IntPtr hwndToClose = IntPtr.Zero;
		
		public override string Name
		{
			get { return "Windows Media Player";}
		}

		public override MBInstance CreateInstance()
		{
			return new PluginInstance(this,wmp_player);
		} 

		/// <summary>
		/// Items that throw while being wrapped are logged and skipped, so the result can be
		/// shorter than the query count: 10 audio items with one failure gives 9.
		/// </summary>
		protected override MBItem[] GetItemsToCache()
		{
			WMPLib.IWMPPlaylist items = collection.getByAttribute("MediaType","audio");
			int count = items.count;

			ArrayList ar = new ArrayList();
			for (int i = 0;i<count;i++)
			{
				try
				{
					ar.Add(new WMPMediaItem(items[i]));
				}
				catch (Exception exc)
				{
					Trace.WriteLine("Exception getting file to cache : "+exc.ToString());
				}
			}

			MBItem[] media = new MBItem[ar.Count];
			for (int i=0;i<media.Length;i++)
			{
				media[i] = (WMPMediaItem) ar[i]; 
			}

			return media;
		}

		[DllImport("WMPE.dll", EntryPoint = "GetWindowsMediaPlayer")]
		extern static WMPLib.IWMPPlayer4 GetWindowsMediaPlayer(IntPtr hwnd);
		public override void Uninitialize()
		{
			if (hwndToClose != IntPtr.Zero)
			{
				// In remote mode, control is switched back from the player application before its
				// window is asked to close.
				if (wmp_player.isRemote)
				{
					wmp_player.playerApplication.switchToControl();
				}
				NativeWindows.PostMessage(hwndToClose, NativeWindows.WM_CLOSE, (UIntPtr) 0, (IntPtr) 0);
			}
		}

		public override bool Initialize(Form form)
		{
			IntPtr hwnd = NativeWindows.FindWindow("WMPlayerApp",null);
			wmp_player = GetWindowsMediaPlayer(form.Handle);

			if (wmp_player == null) return false;
			collection = wmp_player.mediaCollection;
			
			if (wmp_player.isRemote)
			{
				wmp_player.playerApplication.switchToPlayerApplication();
				// Polls every 250 ms with no limit until a "WMPlayerApp" window exists, blocking
				// the calling thread the whole time.
				while (hwnd == IntPtr.Zero)
				{
					Thread.Sleep(250);
					hwnd = NativeWindows.FindWindow("WMPlayerApp",null);
					hwndToClose = hwnd;
				}


				if (hwndToClose != IntPtr.Zero && ShouldHidePlayer)
					NativeWindows.ShowWindowAsync(hwnd, (int)NativeWindows.ShowWindowCommands.ShowMinNoActive);

			}

			// Reached only after a player was obtained; a null player returns false earlier and
			// skips the base initialization.
			return base.Initialize(form);
		}
 
		private  WMPLib.IWMPPlayer4 wmp_player = null;
		private  WMPLib.IWMPMediaCollection collection = null;
	}
}
