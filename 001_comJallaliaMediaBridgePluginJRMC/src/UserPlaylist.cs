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

			// Names in a folder are stored as "path\name", the same form GetUserPlaylist splits on
			// its last backslash.
			if(playlist.Path!=null)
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
				// Only the playlist is renamed; the stored name keeps its old value.
				playlist.Name=value;
			}
		}

		public void Add(MBItem[] items,PlaylistAddPosition position)
		{
			// Next inserts at the start of the list, and End appends after the current last file.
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
