/*
 * Adapts player objects to the plugin's item, playlist and instance abstractions. PluginInstance
 * answers library queries by filtering the media or playlist collection by attribute. It gathers
 * the matching media into an IWMPMedia array and wraps that array in a PluginPlaylist.
 * PluginPlaylist.Play then inserts those media into the player's current playlist, at a position
 * chosen from the PlayMode. WMPMediaItem maps friendly field names and a 0 to 5 rating onto media
 * attributes, and UserPlaylist edits one stored playlist. PlaylistPosition searches for cur_item,
 * which only CurrentItem sets, so positions are found only after CurrentItem has been read.
 */
using System;
using System.Collections;
using System.Diagnostics;
using com.Jallalia;
using com.Jallalia.MediaBridge.Plugin;

namespace com.Jallalia.MediaBridge.Plugin.WMP
{
	#region PluginPlaylist
	class PluginPlaylist : MBPlaylist
	{
		/// <summary>
		/// Keeps a reference to the caller's array, not a copy; items are wrapped only when read.
		/// </summary>
		public PluginPlaylist(PluginInstance instance,WMPLib.IWMPPlayer4 player, WMPLib.IWMPMedia[] media) 
		{
			this.instance = instance;
			this.player = player;
			mediaItems = media;
		}
        
		/// <summary>
		/// Each read builds fresh WMPMediaItem wrappers, so two reads return distinct objects over
		/// the same media.
		/// </summary>
		public MBItem[] Items
		{
			get
			{
				MBItem[] list = new WMPMediaItem[mediaItems.Length];
				for (int i=0;i<list.Length;i++) list[i] = new WMPMediaItem(mediaItems[i]);
				return list;
			}
		}


		#region MBPlaylist Members

		/// <summary>
		/// -1 selects the insert-everything path of the overload below.
		/// </summary>
		public bool Play(PlayMode mode)
		{
			return Play(mode,-1);
		}

		/// <summary>
		/// number of -1 inserts every item; any other value inserts only mediaItems[number] and
		/// must be a valid index.
		/// </summary>
		public bool Play(PlayMode mode,int number)
		{
			if (mode == PlayMode.Replace)
			{
				// Playback is stopped here and restarted at the end, once the new items are in
				// place.
				player.controls.stop();
			}

			// A non-empty PlaylistType means the current playlist is a named one. In Replace mode
			// its items are copied into a new playlist, and that copy is played and then cleared,
			// so that the named playlist keeps its items and only the new ones are queued.
			string type = player.currentPlaylist.getItemInfo("PlaylistType"); 

			if (type.Length > 0 && mode == PlayMode.Replace)
			{
				// Create new playlist
				WMPLib.IWMPPlaylist old = player.currentPlaylist;
				WMPLib.IWMPPlaylist playlist = player.newPlaylist("Playlist1000",null);

				// Now add items
				for (int i=0;i < old.count;i++)
				{
					try
					{
                        // Appends that throw are logged and skipped, so the copy may hold fewer
                        // items than the original.
                        playlist.appendItem(old[i]);
					}
					catch (Exception exc)
					{
						Trace.WriteLine("Exception adding item "+i+" : "+exc.ToString());
					}
				}

				player.currentPlaylist = playlist;
				player.controls.play();
				// Clearing right after play leaves an empty current playlist, so the insertions
				// below start from an empty list.
				playlist.clear();
			}
			else
			{
				// Only Replace empties the current playlist; Next, End and Start keep its items
				// and insert among them.
				if (mode == PlayMode.Replace) player.currentPlaylist.clear();

				WMPLib.IWMPPlaylist playlist = player.currentPlaylist;

				if (!player.currentPlaylist.Equals(playlist))
					player.currentPlaylist = playlist; 
			}

			// Start index by mode: Next inserts after the reported position (position 3 gives 4),
			// End appends at the current length, and Replace and Start insert at 0. Any other mode
			// leaves -1.
			int pos = -1;
			if (mode==PlayMode.Next)
				pos = instance.PlaylistPosition+1;
			else if (mode == PlayMode.End)
				pos = instance.CurrentPlaylistLength;
			else if (mode == PlayMode.Replace || mode == PlayMode.Start)
				pos = 0;

			if (number == -1)
			{
				// pos++ keeps array order: three items starting at 4 land at 4, 5 and 6.
				for (int i=0;i<mediaItems.Length;i++) player.currentPlaylist.insertItem(pos++, mediaItems[i]);
			} 
			else
			{
				// number must index mediaItems; an out-of-range value throws from the array
				// access.
				player.currentPlaylist.insertItem(pos, mediaItems[number]);
			}


			if (mode == PlayMode.Replace)
			{
				player.controls.play();
			}
		 
			// Every path that does not throw returns true.
			return true;
		}

		public MBItem this[int index]
		{
			get 
			{
				return new WMPMediaItem(mediaItems[index]);
			}
		}

		private WMPLib.IWMPMedia[] mediaItems;
		private WMPLib.IWMPPlayer4 player; 
		private PluginInstance instance;
		#endregion
	}

	#endregion

	class WMPMediaItem : MBItem
	{
		private WMPLib.IWMPMedia  media;
		private string key;
       
		public WMPMediaItem(WMPLib.IWMPMedia media)
		{
			this.media = media;
			// The key is read once, so UniqueKey keeps the construction-time SourceURL while
			// Filename re-reads it on each call.
			this.key = media.getItemInfo("SourceURL");
		}

		/// <summary>
		/// Compares player identity rather than keys; CurrentItem and PlaylistPosition rely on this
		/// to recognise the playing media.
		/// </summary>
		public bool Equals(WMPLib.IWMPMedia media)
		{
			return this.media.get_isIdentical(media);
		}

		public WMPLib.IWMPMedia WMPItem
		{
			get{return media;}
		}

		#region MBItem Members

		public bool IsFile
		{
			get { return true;}
		}

		public string this[string param]
		{
			get
			{
				// Known names are mapped to attributes or properties. "All" prints every attribute
				// to the console and then breaks. Any unmatched name, including "All", falls
				// through and is used directly as the attribute name.
				switch (param)
				{
					case "Album":
						return Album;
					case "Album Artist (auto)":
						return Artist;
					case "Artist":
						return Artist;
					case "Filename":
						return Filename;
					case "Track":
						return Name;
					case "File Size":
						return media.getItemInfo("MediaSize");
					case "File Type":
						return media.getItemInfo("FileType");
					case "Media Type":
						return media.getItemInfo("MediaType");
					case "Genre":
						return media.getItemInfo("WM/Genre");
					case "Composer":
						return media.getItemInfo("WM/Composer");
					case "Track #":
						return media.getItemInfo("WM/TrackNumber");
					case "Year":
						return media.getItemInfo("WM/OriginalReleaseYear");
					case "Lyrics":
						return media.getItemInfo("WM/Lyrics");
					case "All":
						int count = media.attributeCount;
						for (int i=0;i<count;i++)
						{
							string name = media.getAttributeName(i);
							string val = media.getItemInfo(name);
							Console.WriteLine("--"+name+"="+val);
						}
						break;
				}
				return media.getItemInfo(param);				
			}
		}

		public string UniqueKey
		{
			get { return key;}
		}

		public string Filename
		{
			get{ return media.getItemInfo("SourceURL");}
		}

  

		public int Rating
		{
			get	
			{ 
				// Maps the stored 0 to 99 rating onto 0 to 5. A value of 0 or below gives 0, 1
				// gives 1, 2 to 25 gives 2, 26 to 50 gives 3, 51 to 75 gives 4, and higher values
				// give 5. For example, 60 reads as 4.
				int val = 0;
				try
				{
					// An empty or non-numeric value throws inside the try and leaves val at 0.
					val = Convert.ToInt32(media.getItemInfo("UserRating"));
				}
				catch	(Exception)	{}
		
				if (val <= 0) return 0;
				if (val == 1) return 1;
				if (val <= 25) return 2;
				if (val <= 50) return 3;
				if (val <= 75) return 4;
				return 5;
			}
			set
			{
				// The inverse mapping stores 2→25, 3→50, 4→75 and 5→99, while other values are
				// stored unchanged. Setting 4 stores 75, which reads back as 4.
				if (value == 2) value = 25;
				else if (value == 3) value = 50;
				else if (value == 4) value = 75;
				else if (value == 5) value = 99;
				media.setItemInfo("UserRating", Convert.ToString(value));
			}
		}

		public string Artist
		{ 
			get
			{  
				string a = media.getItemInfo("WM/AlbumArtist");
				// Falls back to Author when WM/AlbumArtist is null or empty.
				if (a == null || a.Length == 0)
					a = media.getItemInfo("Author");
				return a; 
			}
		}

		public string Album
		{ 
			get{return media.getItemInfo("WM/AlbumTitle");}
		}

		public long Duration
		{ 
			// The cast drops the fractional part, so 215.7 becomes 215.
			get{return (long)media.duration;}
		}

		public string Name
		{ 
			get{return media.name;}
		}

		public string GetAlbumCover(ImageSize size)
		{
			// size is ignored; every size returns the same path.
			return AlbumCover;
		}

		public string AlbumCover
		{
			get
			{
				// Try some common methods
				string file = media.getItemInfo("SourceURL");
				// Looks for Folder.jpg beside the file. For example, C:\Music\A\song.mp3 checks
				// C:\Music\A\Folder.jpg. It returns null when the source has no backslash or the
				// file is missing.
				int index = file.LastIndexOf('\\');
				if (index >= 0) 
				{
					file = file.Substring(0,index)+"\\Folder.jpg";
					if (System.IO.File.Exists(file)) return file;
				}
				return null;

			}
		}

		#endregion
	}

	#region UserPlaylist

	class UserPlaylist : MBUserPlaylist
	{
		public UserPlaylist(WMPLib.IWMPPlaylist playlist)
		{
			this.playlist = playlist;
		}

		public void Remove(MBItem[] items)
		{
			// Every item must be a WMPMediaItem; any other MBItem throws InvalidCastException from
			// the cast.
			foreach (MBItem item in items) 
			{
				WMPMediaItem wi = (WMPMediaItem) item;
				playlist.removeItem(wi.WMPItem);
			}
		}

		public string Name
		{
			get { return playlist.name;}
			set { playlist.name = value;}
		}

		public void Add(MBItem[] items,PlaylistAddPosition position)
		{
			// position is ignored; items are always appended at the end in array order.
			foreach (MBItem item in items) 
			{
				WMPMediaItem wi = (WMPMediaItem) item;
				playlist.appendItem(wi.WMPItem);
			}

		}
		private WMPLib.IWMPPlaylist playlist;
	}

	#endregion

	class PluginInstance : CachingPluginInstance
	{
		private WMPLib.IWMPPlayer4 player;
		private WMPLib.IWMPMediaCollection collection;
        private Plugin parent;
		/// <summary>
		/// The last wrapper CurrentItem returned, reused while the same media plays and searched
		/// for by PlaylistPosition.
		/// </summary>
		private WMPMediaItem cur_item = null;

		public PluginInstance(Plugin parent,WMPLib.IWMPPlayer4 player)
		{
			this.parent = parent;
			this.player = player; 
			this.collection = player.mediaCollection;
		}

		public override MBUserPlaylist GetUserPlaylist(string name,bool create)
		{
			WMPLib.IWMPPlaylistCollection col = player.playlistCollection;
			// With several playlists of one name, the first is used. A null array counts as no
			// match, which gives null unless create is true.
			WMPLib.IWMPPlaylistArray array = col.getByName(name);
		    int count = 0;
			if (array != null)
			    count = array.count;


			if (count > 0) 
			{
				return new UserPlaylist(array.Item(0));
			}

			if (create) 
			{
				return new UserPlaylist(col.newPlaylist(name));
			}

			return null;
		}

		public override bool RemovePlaylistFile(int which)
		{
			try
			{
		    	// A bad index is logged rather than thrown, and the method returns true either
		    	// way.
		    	WMPLib.IWMPMedia media = player.currentPlaylist[which];
				if (media != null) 
					player.currentPlaylist.removeItem(media);
			}
			catch (Exception exc)
			{
		           Trace.WriteLine("Error removing playlist file : "+which+","+exc.ToString());
			}

			return true;
		}
		
		public override MBUserPlaylist[] GetUserPlaylists()
		{
			WMPLib.IWMPPlaylistCollection col = player.playlistCollection;
			WMPLib.IWMPPlaylistArray items = col.getAll();
			int count = items.count;

			MBUserPlaylist[] list = new MBUserPlaylist[count];
			for (int i=0;i<count;i++)
			{
				list[i] = new UserPlaylist(items.Item(i));
			}
			return list;
		}

		public override string[] GetPlaylists()
		{
			WMPLib.IWMPPlaylistCollection col = player.playlistCollection;
			WMPLib.IWMPPlaylistArray items = col.getAll();
			int count = items.count;

			string[] list = new string[count];
			for (int i=0;i<count;i++)
			{
				WMPLib.IWMPPlaylist playlist = items.Item(i);
				list[i] = playlist.name;
			}
			return list;
		}

		public override MBItem[] GetLibrary(string path)
		{
			// "Playlists" lists two folders. "Playlists\Auto Playlists" lists playlists whose
			// PlaylistType is "Auto", and any other second segment lists the rest. Deeper paths
			// use the last segment as a playlist name, so "Playlists\My Playlists\Road" lists the
			// tracks of "Road". Other paths go to the base class.
			if (path.StartsWith("Playlists"))
			{
				string[] paths = path.Split(new char[] {'\\'});
				if (paths.Length == 1)
				{
					MBItem[] items =  {new MBStringItem("My Playlists"), new MBStringItem("Auto Playlists")};
					return items;
				}
				else if (paths.Length == 2)
				{
					bool autoPlaylist = false;
					bool normalPlaylist = true;

					if (paths[1].Equals("Auto Playlists"))
					{
						autoPlaylist = true;
						normalPlaylist = false;
					}

					WMPLib.IWMPPlaylistCollection col = player.playlistCollection;
					WMPLib.IWMPPlaylistArray items = col.getAll();
					int count = items.count;
			
					ArrayList al = new ArrayList();
					for (int i=0;i<count;i++)
					{
						try
						{
							WMPLib.IWMPPlaylist playlist = items.Item(i);
							string type  = playlist.getItemInfo("PlaylistType");
				
							if (type.Equals("Auto"))
							{
								if (autoPlaylist)
									al.Add(new MBStringItem(playlist.name));
							}
							else 
							{
								if (normalPlaylist)
									al.Add(new MBStringItem(playlist.name));
							}
						} 
						catch (Exception exc)
						{
							// Playlists that throw are logged with a 1-based index and left out.
							Trace.WriteLine (string.Format("Error getting playlist {0}/{1} : {2}",i+1,count,exc.ToString()));
						}
					}
					MBItem[] newItems = new MBItem[al.Count];
						
					for (int i=0;i<al.Count;i++)
					{
						newItems[i] = (MBItem) al[i];
					}

					return newItems;
				}
				else
				{
					WMPLib.IWMPPlaylistCollection col = player.playlistCollection;
					WMPLib.IWMPPlaylistArray items = col.getByName(paths[paths.Length -1]);
					// Only the first playlist with the name is listed; no match gives an empty
					// array.
					if (items.count > 0)
					{
						WMPLib.IWMPPlaylist playlist = items.Item(0);
						int count = playlist.count;

						ArrayList al = new ArrayList();
						for (int i=0;i<count;i++)
						{
							try
							{
								al.Add(new WMPMediaItem(playlist[i]));
							}
							catch (Exception exc)
							{
								Trace.WriteLine("Exception getting file from playlist : "+exc.ToString());
							}
						}
				
						MBItem[] newItems = new MBItem[al.Count];
						
						for (int i=0;i<al.Count;i++)
						{
							newItems[i] = (MBItem) al[i];
						}
						
						return newItems;
					}
					else return new MBItem[0];
				}
			}

			return base.GetLibrary (path);
		}

		public override MBPlaylist GetPlaylist(string name)
		{
			WMPLib.IWMPPlaylistCollection col = player.playlistCollection;
			WMPLib.IWMPPlaylistArray items = col.getByName(name);

			int count = 0;
			if (items != null)
				count = items.count;

			// Unknown names return null; media that throw while being fetched are logged and
			// omitted from the playlist.
			if (count > 0)
			{
				WMPLib.IWMPPlaylist playlist = items.Item(0);
				count = playlist.count;
				ArrayList ar = new ArrayList();
				for (int i=0;i<count;i++)
				{
					try
					{
						ar.Add(playlist[i]);
					}
					catch (Exception exc)
					{
						Trace.WriteLine("Exception fetching file for playlist : "+exc.ToString());
					}
				}

				WMPLib.IWMPMedia[] media = new WMPLib.IWMPMedia[ar.Count];
				for (int i=0;i<ar.Count;i++)
				{
					media[i] = (WMPLib.IWMPMedia) ar[i];
				}

				return new PluginPlaylist(this,player,media);
			}
			return null;
		}

		public override bool PlayFile(string path,PlayMode mode,int param)
		{
			// Needs an exact SourceURL match in the library; an unmatched path returns false
			// without touching the current playlist.
			WMPLib.IWMPPlaylist items = collection.getByAttribute("SourceURL", path);
			int count = items.count;
			if (count > 0)
			{
				// Only the first library match for the path is queued.
				return new PluginPlaylist(this,player,new WMPLib.IWMPMedia[]{items[0]}).Play(mode);
			}	
			return false;
		}

		public override MBPlaylist GetTracksForAlbum(string album)
		{
			// Matches the album title exactly across the whole collection, without the audio
			// filter GetItemsToCache applies.
			WMPLib.IWMPPlaylist items = collection.getByAttribute("WM/AlbumTitle", album);

			ArrayList ar = new ArrayList();
			for (int i = 0;i<items.count;i++)
			{
				try
				{
					ar.Add(items[i]);	
				}
				catch (Exception exc)
				{
					Trace.WriteLine("Exception getting tracks for album : "+exc.ToString());
				}
			}

			WMPLib.IWMPMedia[] media = new WMPLib.IWMPMedia[ar.Count];
			for (int i=0;i<ar.Count;i++)
			{
				media[i] = (WMPLib.IWMPMedia) ar[i];
			}

			return new PluginPlaylist(this,player,media);
		}

		public override MBPlaylist GetTracksForArtistAlbum(string artist,string album)
		{
			WMPLib.IWMPPlaylist items  = collection.getByAttribute("WM/AlbumArtist", artist);
			ArrayList ar = new ArrayList();
			int count = items.count;
			// Author is searched only when no item has that WM/AlbumArtist. A null or empty album
			// then keeps all of that artist's tracks.
			if (count == 0)
			{
				items  = collection.getByAttribute("Author", artist);
				count = items.count;
			}
			for (int i = 0;i<count;i++)
			{
				try
				{
					WMPLib.IWMPMedia media = items[i];

					if (album == null || album.Length == 0 || album.Equals(media.getItemInfo("WM/AlbumTitle")))
					{
						ar.Add(media);
					}
				}
				catch (Exception exc)
				{
					Trace.WriteLine("Exception getting tracks for artistalbum : "+exc.ToString());
				}
			}

			WMPLib.IWMPMedia[] media2 = new WMPLib.IWMPMedia[ar.Count];
			for (int i=0;i<ar.Count;i++)
			{
				media2[i] = (WMPLib.IWMPMedia) ar[i];
			}

			return new PluginPlaylist(this,player, media2);
		}

		public override  MBPlaylist GetTracksForGenreArtistAlbum(string genre, string artist, string album)
		{
			WMPLib.IWMPPlaylist items = collection.getByAttribute("WM/Genre", genre);
			ArrayList ar = new ArrayList();
			int count = items.count;
			for (int i = 0;i<count;i++)
			{
				try
				{
					WMPLib.IWMPMedia media = items[i];
					string curArtist = media.getItemInfo("WM/AlbumArtist");

					// Only a null album artist falls back to WM/Artist; an empty string is
					// compared as it is. The comparison is exact and case-sensitive.
					if (curArtist == null)
					{
						curArtist = media.getItemInfo("WM/Artist");
						if (curArtist == null) curArtist="";
					}

					if (curArtist.Equals(artist))
					{
						if (album == null || album.Length == 0 || album.Equals(media.getItemInfo("WM/AlbumTitle")))
						{
							ar.Add(media);
						}
					}
				}
				catch (Exception exc)
				{
					Trace.WriteLine("Exception getting tracks for genre album "+exc.ToString());
				}
			}

			WMPLib.IWMPMedia[] media2 = new WMPLib.IWMPMedia[ar.Count];
			for (int i=0;i<ar.Count;i++)
			{
				media2[i] = (WMPLib.IWMPMedia) ar[i];
			}

			return new PluginPlaylist(this,player, media2);
}

		public override MBPlaylist GetTracksForGenreAlbum(string genre, string album)
		{
			WMPLib.IWMPPlaylist items  = collection.getByAttribute("WM/Genre", genre);
			ArrayList ar = new ArrayList();
			int count = items.count;
			for (int i = 0;i<count;i++)
			{
				try
				{
					WMPLib.IWMPMedia media = items[i];

					// A null or empty album keeps every track in the genre.
					if (album == null || album.Length == 0 || album.Equals(media.getItemInfo("WM/AlbumTitle")))
					{
						ar.Add(media);
					}
				}
				catch (Exception exc)
				{
					Trace.WriteLine("Exception getting tracks for genre album "+exc.ToString());
				}
			}

			WMPLib.IWMPMedia[] media2 = new WMPLib.IWMPMedia[ar.Count];
			for (int i=0;i<ar.Count;i++)
			{
				media2[i] = (WMPLib.IWMPMedia) ar[i];
			}

			return new PluginPlaylist(this,player, media2);

		}

		public override int CurrentPlaylistLength
		{
			get
			{
				WMPLib.IWMPPlaylist playlist = player.currentPlaylist;
				return playlist.count;
			}
		}

		public override MBItem[] CurrentPlaylist
		{
			get
			{
				WMPLib.IWMPPlaylist playlist = player.currentPlaylist;
				int count = playlist.count;

				ArrayList ar = new ArrayList();

				// Failed items are omitted, so the result can be shorter than
				// CurrentPlaylistLength. Only the last exception is logged, once, after the loop.
				Exception exc=null;
				for (int i=0;i<count;i++)
				{
					try
					{
						ar.Add(new WMPMediaItem(playlist[i]));
					}
					catch (Exception e)
					{
						exc = e;
					}
				}
				if (exc != null) Trace.WriteLine("Exception getting one or more files for current playlist : "+exc.ToString());

				WMPMediaItem[] items = new WMPMediaItem[ar.Count];
				for (int i=0;i<ar.Count;i++)
				{
					items[i] =(WMPMediaItem) ar[i];
				}

				return items;
			}
		}

		public override MBItem GetCurrentPlaylistItem(int number)
		{
			WMPLib.IWMPPlaylist playlist = player.currentPlaylist;
			// An index at or beyond the count returns null instead of throwing.
			if (number < playlist.count)
			{
				return new WMPMediaItem(playlist[number]);
			}
			return null;
		}

		public override int PlaylistPosition
		{
			get
			{
				// 0 is returned when nothing is tracked or the tracked media is absent, the same
				// value as the first item. When the same media appears twice, the first match
				// wins.
				if (cur_item == null) return 0;
			
				WMPLib.IWMPPlaylist playlist = player.currentPlaylist;
				int count = playlist.count;

				for (int i=0;i<count;i++)
				{
					WMPLib.IWMPMedia media = playlist[i];
					if (cur_item.Equals(media))
						return i;
				}
				return 0;
			}
			set 
			{
				WMPLib.IWMPPlaylist playlist = player.currentPlaylist;
				// Out-of-range values are ignored; a valid value starts that item playing.
				if (value < playlist.count)
				{
					player.controls.playItem(playlist[value]);
				}
			}

		}

		public override MBItem CurrentItem
		{
			get
			{
				WMPLib.IWMPMedia media = player.currentMedia;

				if (media == null)
				{
					cur_item = null;
					return cur_item;
				}

				// While the identical media keeps playing, the same wrapper is returned, so
				// PlaylistPosition keeps finding it.
				if (cur_item != null && cur_item.Equals(media))
				{
					return cur_item;
				}

				cur_item = new WMPMediaItem(media);
				return cur_item;
			}
		}

		public override int Volume
		{
			get
			{
				return player.settings.volume;
			}
			set
			{
				player.settings.volume = value;
			}
		}

		public override bool Mute
		{
			get
			{

				return player.settings.mute;
			}
			set
			{
				player.settings.mute = value;
			}
		}

		public override int Balance
		{
			get
			{
				return player.settings.balance;
			}
			set
			{
				player.settings.balance = value;
			}
		}

		public override long TrackPosition
		{
			get
			{
				// The cast drops fractional seconds from the player's position.
				return (long) player.controls.currentPosition;
			}
			set
			{
				player.controls.currentPosition = value;
			}
		}

		public override void  Pause()
		{
			player.controls.pause();
		}

		public override bool PlayState
		{
			get
			{
				// Only the playing state reads true; paused, stopped and other states all read
				// false.
				return player.playState == WMPLib.WMPPlayState.wmppsPlaying;
			}
			set
			{
				if (value) player.controls.play();
				else player.controls.pause();
			}
		}

		public override void  PreviousTrack()
		{
			player.controls.previous();
		}

		public override void  Play()
		{
			player.controls.play();
		}

		public override void  NextTrack()
		{
			player.controls.next();
		}

		public override bool ContinuousState
		{
			get
			{
				// Maps onto the player's "loop" mode flag.
				return player.settings.getMode("loop");
			}
			set
			{
				player.settings.setMode("loop", value);
			}
		}

		public override void  Stop()
		{
			player.controls.stop();
		}

		public override bool ShuffleState
		{
			get
			{
				// Maps onto the player's "shuffle" mode flag.
				return player.settings.getMode("shuffle");
			}
			set
			{
				player.settings.setMode("shuffle", value);
			}
		}
	}

}
