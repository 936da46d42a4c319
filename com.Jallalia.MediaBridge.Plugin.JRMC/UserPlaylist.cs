/*
 * Wraps one player playlist and keeps its name as "folder\name", the same form that
 * GetUserPlaylist splits. Items are added and removed by filename.
 */
using MediaJukebox;

namespace com.Jallalia.MediaBridge.Plugin.JRMC
{
	/// <summary>
	/// User playlist class
	/// </summary>
	public class UserPlaylist : MBUserPlaylist
	{
		PluginInstance instance;
		MJPlaylistAutomation playlist;
		string name;

		public UserPlaylist(PluginInstance instance, MJPlaylistAutomation playlist)
		{
			this.instance=instance;
			this.playlist=playlist;

			if(!string.IsNullOrEmpty(playlist.Path))
				name=playlist.Path+"\\"+playlist.Name;
			else
				name=playlist.Name;
		}

		public void Remove(MBItem[] items)
		{
			foreach(MBItem item in items)
				playlist.RemoveFile(item.Filename);
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				// The stored name keeps its folder part.
				playlist.Name=value;
				// Keeps everything up to the last backslash: "Rock\Mix" renamed "Chill" becomes
				// "Rock\Chill". With no folder part (-1 + 1 = 0), the name becomes just the new
				// value.
				name=name.Substring(0,name.LastIndexOf('\\')+1)+value;
			}
		}

		public void Add(MBItem[] items,PlaylistAddPosition position)
		{
			// End appends after the last file, while Next and any other position insert at 0. The
			// pos++ keeps the items in their given order.
			int pos=0;
			switch(position)
			{
				case PlaylistAddPosition.End:
					pos=playlist.GetFiles().GetNumberFiles();
					break;
				case PlaylistAddPosition.Next:
					pos=0;
					break;
			}

			foreach(MBItem item in items)
				playlist.AddFile(item.Filename,pos++);
		}
	}
}
