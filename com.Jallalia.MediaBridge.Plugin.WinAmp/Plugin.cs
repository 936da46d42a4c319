/*
 * Connects a media player, driven through the ActiveWinamp objects, to the MBItem, MBPlaylist and
 * caching plugin interfaces. Plugin must be initialized first: Initialize finds or waits for the
 * player window and creates the Application object, and CreateInstance then hands that object to
 * each PluginInstance. PluginInstance forwards transport, volume, playlist and library-query calls
 * to it. Plugin also tracks the current item, its rating and the volume saved by mute. The
 * player's playlists and query results are indexed from 1, so the wrappers add or subtract one to
 * present 0-based positions. MediaItem wraps one library entry, and PluginPlaylist enqueues or
 * inserts a fixed array of entries.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace com.Jallalia.MediaBridge.Plugin.WinAmp
{
	public class Plugin : CachingPlugin
	{
		/// <summary>
		/// Set by Initialize and cleared by Uninitialize; CreateInstance passes this same object to
		/// every PluginInstance.
		/// </summary>
		private ActiveWinamp.Application winamp;
		private ActiveWinamp.Playlist cur_playlist;
		/// <summary>
		/// Raw 0-255 level saved by Mute; it stays 0 until the first mute of a non-zero volume, so
		/// unmuting before that sets the volume to 0.
		/// </summary>
		private int stored_volume;
        /// <summary>
        /// Rating of the item last resolved by CurrentItem, or 0 when there is none.
        /// </summary>
        private int rating = 0;
        /// <summary>
        /// Reused while the playlist's current entry keeps the same DbIndex, so repeated reads
        /// return the same object and don't reload the rating.
        /// </summary>
        private MBItem cur_item = null;
        private ActiveWinamp.MediaItem media = null;
        /// <summary>
        /// Set only when Initialize had to wait for the player window; a window that already
        /// existed is never closed by Uninitialize.
        /// </summary>
        private IntPtr hwndToClose = IntPtr.Zero;

		public Plugin()
		{
		}

        /// <summary>
        /// Re-reads the playlist on every call, and matches the current entry to the cached item by
        /// comparing its DbIndex string with UniqueKey. Example: if the current entry has DbIndex
        /// 42 and cur_item.UniqueKey is "42", the cached item is returned and rating is untouched;
        /// otherwise a new MediaItem is built and rating is reloaded from the entry.
        /// </summary>
        public MBItem CurrentItem
        {
            get
            {
                cur_playlist = winamp.Playlist;

                int index = cur_playlist.Position;
                // Position and the playlist indexer are 1-based, hence the comparison with <=
                // Count.
                if (index <= cur_playlist.Count)
                {
                    media = cur_playlist[index];

                    if (cur_item != null && Convert.ToString(media.DbIndex).Equals(cur_item.UniqueKey))
                        return cur_item;
                    else
                    {
                        cur_item = new MediaItem(this, media);
                        rating = media.Rating;
                        return cur_item;
                    }
                }
                else if(cur_item != null)
                    cur_item = null;
                // Clearing media also stops the Rating setter from writing to a stale entry.
                media = null;
                rating = 0;
                return null;
            }
        }

        public int Rating
        {
            get	
            {
                return rating;
            }
            set
            {
            	rating = value;
                // This writes to the media object last resolved by CurrentItem, if there is one.
                if (media != null)
                    media.Rating = (byte)value;
            }
        }

        public bool Mute
        {
            // Reports muted whenever the volume is 0, however it got there.
            get
            {
                return winamp.Volume == 0;
            }
            set
            {
                if (value)
                {
                    // The raw 0-255 volume is kept so that unmuting restores the exact previous
                    // level. Muting while already muted keeps the stored value.
                    if (winamp.Volume != 0)
                        stored_volume = winamp.Volume;
                    winamp.Volume = 0;
                }
                else
                    winamp.Volume = (byte)stored_volume;
            }
        }

        /// <summary>
        /// Wraps every element of the result of an empty-string library query; the returned array
        /// starts at index 1, so slot x reads element x + 1.
        /// </summary>
        protected override MBItem[] GetItemsToCache()
        {
            Array a = (Array)winamp.MediaLibrary.RunQueryArray("");
            MBItem[] items = new MBItem[a.Length];
            for (int x = 0; x < a.Length; x++)
                items[x] = new MediaItem(this, (ActiveWinamp.MediaItem)a.GetValue(x + 1));
            return items;
        }

		/// <summary>
		/// Resets the cached item state, then looks up the player window by class name. If there is
		/// no window, it polls every 250 ms with no time limit, blocking the caller until one
		/// appears. The window is then remembered for closing and, when ShouldHidePlayer is set,
		/// minimized without taking focus.
		/// </summary>
		public override bool Initialize(Form form)
		{
            media = null;
            cur_item = null;
            cur_playlist = null;
            IntPtr hwnd = NativeWindows.FindWindow("Winamp v1.x",null);
			winamp = new ActiveWinamp.ApplicationClass();

            if (hwnd == IntPtr.Zero)
            {
                while (hwnd == IntPtr.Zero)
                {
                    System.Threading.Thread.Sleep(250);
                    hwnd = NativeWindows.FindWindow("Winamp v1.x", null);
                }

                hwndToClose = hwnd;
                if (ShouldHidePlayer)
                    NativeWindows.ShowWindowAsync(hwnd, (int)NativeWindows.ShowWindowCommands.ShowMinNoActive);
            }

			return base.Initialize(form);
		}

        /// <summary>
        /// Closes the player only when Initialize saw its window appear; after this, CreateInstance
        /// would pass a null Application.
        /// </summary>
        public override void Uninitialize()
        {
            if (hwndToClose != IntPtr.Zero)
                NativeWindows.PostMessage(hwndToClose, NativeWindows.WM_CLOSE,(UIntPtr)0 , (IntPtr)0);
            winamp = null;
        }


		/// <summary>
		/// The instance's constructor reads winamp.Playlist, so this must follow Initialize.
		/// </summary>
		public override MBInstance CreateInstance()
		{
			return new PluginInstance(this, winamp);
		}


		public override string Name
		{
			get { return "WinAmp"; }
		}
	}


    /// <summary>
    /// Every property reads the wrapped entry live; nothing is copied at construction.
    /// </summary>
    class MediaItem : MBItem
    {
        ActiveWinamp.MediaItem media;
        Plugin plugin;

        public MediaItem(Plugin plugin, ActiveWinamp.MediaItem media)
        {
            this.plugin = plugin;
            this.media = media;
        }

        #region MBItem Members

        public bool IsFile
        {
            get { return true; }
        }

        /// <summary>
        /// Maps column names to fields: "Album Artist (auto)" falls back to the track artist, and
        /// any unknown name gives an empty string rather than null.
        /// </summary>
        public string this[string param]
        {
            get 
            { 
                switch (param)
                {
                    case "Album":
                        return Album;
                    case "Album Artist (auto)":
                    case "Artist":
                        return Artist;
                    case "Track":
                        return Name;
                    case "Genre":
                        return media.Genre;
                    case "Filename":
                        return Filename;
                    case "Track #":
                        return Convert.ToString(media.Track);
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// DbIndex as text; Plugin.CurrentItem compares against this to decide whether the cached
        /// item is still current.
        /// </summary>
        public string UniqueKey
        {
            get { return Convert.ToString(media.DbIndex); }
        }

        public int Rating
        {
            get
            {
                return media.Rating;
            }
            set
            {
                media.Rating = (byte)value;
            }
        }

        public string Artist
        {
            get { return media.Artist; }
        }

        public string Album
        {
            get { return media.Album; }
        }

        public long Duration
        {
            get { return media.Length; }
        }

        public string Name
        {
            get { return media.Title; }
        }

        public string Filename
        {
            get { return media.Filename; }
        }

        /// <summary>
        /// The size is ignored; every size gets the same folder image.
        /// </summary>
        public string GetAlbumCover(ImageSize size)
        {
            return AlbumCover;
        }

        /// <summary>
        /// Looks for Folder.jpg beside the track. Example: "C:\Music\X\01.mp3" yields
        /// "C:\Music\X\Folder.jpg" if that file exists; a filename with no backslash, or a missing
        /// image, gives null.
        /// </summary>
        public string AlbumCover
        {
            get
            {
                string ret = media.Filename;
                int last = ret.LastIndexOf('\\');
                if (last >= 0)
                {
                    ret = ret.Substring(0, last) + "\\Folder.jpg";
                    if (System.IO.File.Exists(ret))
                        return ret;
                }
                return null;
            }
        }
        #endregion
    }


    /// <summary>
    /// Holds a fixed array of library entries and builds new MediaItem wrappers on every access.
    /// </summary>
    public class PluginPlaylist : MBPlaylist
    {
        ActiveWinamp.MediaItem[] mediaItems;
        PluginInstance instance;

        public PluginPlaylist(PluginInstance instance, ActiveWinamp.MediaItem[] mediaItems)
        {
            this.instance = instance;
            this.mediaItems = mediaItems;
        }

        public MBItem[] Items
        {
            get
            {
                MBItem[] items = new MediaItem[mediaItems.Length];
                for (int x = 0; x < items.Length; x++)
                    items[x] = new MediaItem(instance.Plugin, mediaItems[x]);
                return items;
            }
        }

        public MBItem this[int index]
        {
            get { return new MediaItem(instance.Plugin, mediaItems[index]); }
        }

        public bool Play(PlayMode mode)
        {
            // -1 means every entry in the array rather than one index.
            return Play(mode, -1);
        }

        /// <summary>
        /// Replace stops, clears, enqueues and then starts playback; Append only enqueues. Every
        /// other mode inserts, at 0 by default or after the current track for QueueNext. When
        /// number is not -1, it is a 0-based index into mediaItems.
        /// </summary>
        public bool Play(PlayMode mode, int number)
        {
            if (mode == PlayMode.Replace)
            {
                instance.WinAmp.StopPlayback();
                instance.WinAmpPlaylist.Clear();
            }

            if (mode == PlayMode.Replace || mode == PlayMode.Append)
            {
                if (number == -1)
                    foreach (ActiveWinamp.MediaItem mi in mediaItems)
                        mi.Enqueue();
                else
                    mediaItems[number].Enqueue();
            }
            else
            {
                int position = 0;
                if (mode == PlayMode.QueueNext)
                    position = instance.PlaylistPosition + 1;

                if (number == -1)
                    foreach (ActiveWinamp.MediaItem mi in mediaItems)
                        mi.Insert(position++);
                else
                    mediaItems[number].Insert(position);
            }

            if (mode == PlayMode.Replace)
                instance.WinAmp.Play();

            return true;
        }
    }

    /// <summary>
    /// Keeps the Application, Playlist and MediaLibrary objects taken at construction, and reads
    /// Mute and the current item through the shared Plugin.
    /// </summary>
    public class PluginInstance : CachingPluginInstance
    {
        private ActiveWinamp.Application winamp;
        private ActiveWinamp.Playlist cur_playlist;
        private ActiveWinamp.MediaLibrary library;

        private Plugin plugin;

        public Plugin Plugin { get { return plugin; } }

        public ActiveWinamp.Application WinAmp { get { return winamp; } }

        public override bool Mute { get {return plugin.Mute; } set { plugin.Mute = value;} }

        public ActiveWinamp.Playlist WinAmpPlaylist
        {
            get {return cur_playlist;}
        }

		/// <summary>
		/// No named playlists are exposed; GetPlaylist likewise always returns null.
		/// </summary>
		public override string[] GetPlaylists()
		{
            return new string[0];
		}

		public override MBPlaylist GetPlaylist(string name)
		{
            return null;
		}

        /// <summary>
        /// Converts a 1-based query result into a 0-based array in reverse order. Example: elements
        /// 1, 2, 3 become ret[0] = 3, ret[1] = 2, ret[2] = 1.
        /// </summary>
        public ActiveWinamp.MediaItem[] ConvertArray(Array array)
        {
            ActiveWinamp.MediaItem[] ret = new ActiveWinamp.MediaItem[array.Length];
            int x = 0;
            for (int i = array.Length; i > 0; i--)
                ret[x++] = (ActiveWinamp.MediaItem)array.GetValue(i);
            return ret;
        }

        /// <summary>
        /// Puts the album text between double quotes in the query and returns the results reversed
        /// by ConvertArray.
        /// </summary>
        public override MBPlaylist GetTracksForAlbum(string album)
        {
            return new PluginPlaylist(this, ConvertArray((Array)library.RunQueryArray("Album = \"" + album + "\"")));
        }

        public override MBPlaylist GetTracksForArtistAlbum(string artist, string album)
        {
            // Clauses are joined with " and " only when both are present. Example: artist "A" and
            // album "B" give Artist = "A" and Album = "B"; only an album gives Album = "B".
            string query = "";
            if (artist != null && artist.Length > 0)
                query = "Artist = \"" + artist + "\"";
            if (album != null && album.Length > 0)
            {
                if (query.Length > 0)
                    query = query + " and ";
                query = query + "Album = \"" + album + "\"";
            }
            // The query narrows the set, then the loop below keeps only exact, case-sensitive
            // matches on each field. Null fields count as empty, so an empty argument matches only
            // tracks with an empty field, while a null album matches every album. When both
            // arguments are empty, the query string is empty.
            Array tracks = (Array)library.RunQueryArray(query);
            System.Collections.ArrayList tmp = new System.Collections.ArrayList();

            foreach (ActiveWinamp.MediaItem mi in tracks)
            {
                string ar = mi.Artist;
                if (ar == null)
                    ar = "";
                string b = mi.Album;
                if (b == null)
                    b = "";

                if (ar.Equals(artist) && (album == null || b.Equals(album)))
                    tmp.Add(mi);
            }

            // Copies the matches in reverse, the same order that ConvertArray produces.
            ActiveWinamp.MediaItem[] order = new ActiveWinamp.MediaItem[tmp.Count];
            int x = 0;
            for (int i = tmp.Count - 1; i >= 0; i--)
                order[x++] = (ActiveWinamp.MediaItem)tmp[i];

            return new PluginPlaylist(this, order);
        }

        public override MBPlaylist GetTracksForGenreAlbum(string genre, string album)
        {
            string query = "";
            if (genre != null && genre.Length > 0)
                query = "Genre = \"" + genre + "\"";

            if (album != null && album.Length > 0)
            {
                if (query.Length > 0)
                    query = query + " and ";
                query = query + "Album = \"" + album + "\"";
            }
            // This filters the same way as GetTracksForArtistAlbum, using genre instead of artist,
            // but compares the genre ignoring case, as the cache lists it in its own spelling.
            Array tracks = (Array)library.RunQueryArray(query);
            System.Collections.ArrayList tmp = new System.Collections.ArrayList();

            foreach (ActiveWinamp.MediaItem mi in tracks)
            {
                string ge = mi.Genre;
                if (ge == null)
                    ge = "";
                string b = mi.Album;
                if (b == null)
                    b = "";

                // As above, a null genre matches nothing, because Equals with null is false.
                if (ge.Equals(genre, StringComparison.OrdinalIgnoreCase) && (album == null || b.Equals(album)))
                    tmp.Add(mi);
            }

            ActiveWinamp.MediaItem[] order = new ActiveWinamp.MediaItem[tmp.Count];
            int x = 0;
            for (int i = tmp.Count - 1; i >= 0; i--)
                order[x++] = (ActiveWinamp.MediaItem)tmp[i];

            return new PluginPlaylist(this, order);
        }

        public override MBPlaylist GetTracksForGenreArtistAlbum(string genre, string artist, string album)
        {
            string query = "";
            if (genre != null && genre.Length > 0)
                query = "Genre = \"" + genre + "\"";
            if (artist != null && artist.Length > 0)
            {
                if (query.Length > 0)
                    query = query + " and ";
                query = query + "Artist = \"" + artist + "\"";
            }
            if (album != null && album.Length > 0)
            {
                if (query.Length > 0)
                    query = query + " and ";
                query = query + "Album = \"" + album + "\"";
            }
            // This filters the same way as the two-field lookups, but requires artist and album to
            // match exactly and the genre to match ignoring case.
            Array tracks = (Array)library.RunQueryArray(query);
            System.Collections.ArrayList tmp = new System.Collections.ArrayList();

            foreach (ActiveWinamp.MediaItem mi in tracks)
            {
                string ge = mi.Genre;
                if (ge == null)
                    ge = "";
                string b = mi.Album;
                if (b == null)
                    b = "";
                string a = mi.Artist;
                if (a == null)
                    a = "";

                // Here the album is compared with no null check, so a null album matches no track,
                // unlike the two-field lookups.
                if (ge.Equals(genre, StringComparison.OrdinalIgnoreCase) && a.Equals(artist) && b.Equals(album))
                    tmp.Add(mi);
            }

            ActiveWinamp.MediaItem[] order = new ActiveWinamp.MediaItem[tmp.Count];
            int x = 0;
            for (int i = tmp.Count - 1; i >= 0; i--)
                order[x++] = (ActiveWinamp.MediaItem)tmp[i];

            return new PluginPlaylist(this, order);
        }

		/// <summary>
		/// Playlist and library are read once here, and every later call uses these objects.
		/// </summary>
		public PluginInstance(Plugin plugin,ActiveWinamp.Application winamp)
		{
            this.plugin = plugin;
			this.winamp = winamp;
            cur_playlist = this.winamp.Playlist;
			library = winamp.MediaLibrary;
		}

		public override MBItem[] SearchLibrary(string query)
		{
            // A leading '?' passes the rest to the library unchanged as a raw query. Anything else,
            // an empty query too, is wrapped into a "has" match over album, title, genre and
            // artist, with the same text in each of the four places.
            if (!query.StartsWith("?"))
                query = String.Format("album has \"{0}\" or title has \"{0}\" or genre has \"{0}\" or artist has \"{0}\"", query);
            else
                query = query.Substring(1);

			// Results are kept in query order, not reversed as in the album lookups, and shifted
			// from 1-based indexes.
			Array a = (Array)library.RunQueryArray(query);
			MBItem[] items = new MBItem[a.Length];
			for (int x=0; x < a.Length; x++)
				items[x] = new MediaItem(plugin, (ActiveWinamp.MediaItem)a.GetValue(x+1));
			return items;
		}

        /// <summary>
        /// which is 0-based. If the entry being removed is the one playing, playback stops and the
        /// same 1-based position is set again after the delete, so the following track starts.
        /// Example: playing at 5, which = 4; after deletion the old sixth track sits at 5 and
        /// plays.
        /// </summary>
        public override bool RemovePlaylistFile(int which)
        {
            int pos = cur_playlist.Position;
            bool needToPlay = false;
            if (pos == (which + 1) && PlayState)
            {
                needToPlay = true;
                Stop();
            }
            cur_playlist.DeleteIndex(which + 1);
            if (needToPlay)
            {
                cur_playlist.Position = pos;
                Play();
            }
            return true;
        }

        /// <summary>
        /// Looks up the entry by path, then picks an insert position: 0 after clearing for Replace,
        /// Count for Append, 0 for QueueNow, and the 1-based current position for QueueNext, the
        /// same spot PluginPlaylist.Play uses.
        /// </summary>
        public override bool PlayFile(string path, PlayMode mode, int param)
        {
            ActiveWinamp.MediaItem mi = library.GetItem(path);
            int position = 0;
            if (mode == PlayMode.Replace)
            {
                winamp.StopPlayback();
                cur_playlist.Clear();
            }
            else if (mode == PlayMode.Append)
                position = cur_playlist.Count;
            else if (mode == PlayMode.QueueNow)
                position = 0;
            else if (mode == PlayMode.QueueNext)
                position = cur_playlist.Position;

            mi.Insert(position);

            if (mode == PlayMode.Replace)
                winamp.Play();
            return true;
        }

		/// <summary>
		/// number is 0-based, and anything at or beyond Count gives null.
		/// </summary>
		public override MBItem GetCurrentPlaylistItem(int number)
		{
			if (number < cur_playlist.Count)
				return new MediaItem(plugin, cur_playlist[number+1]);
			return null;
		}

		/// <summary>
		/// Setting the position also starts playback. Example: setting 2 moves the player to
		/// 1-based position 3 and plays.
		/// </summary>
		public override int PlaylistPosition
		{
			get { return cur_playlist.Position-1; }
            set
            {
                cur_playlist.Position = value + 1;
                winamp.Play();
            }
		}

        public override int CurrentPlaylistLength
        {
            get 
            {
                // Any exception while reading the count is reported as an empty playlist.
                try
                {
                    return cur_playlist.Count; 
                }
                catch (System.Exception)
                {
                    return 0;
                }
            }
        }

		public override MBItem[] CurrentPlaylist
		{
			get 
			{
				// Entries 1 to Count fill slots 0 to Count - 1.
				MBItem[] items = new MediaItem[cur_playlist.Count];
				for(int x=0;x < cur_playlist.Count;x++)
					items[x] = new MediaItem(plugin, cur_playlist[x+1]);
				return items;
			}
		}

		public override MBItem CurrentItem
		{
			get
            {
                // Goes through the shared Plugin so that its cached item and rating are reused.
                return plugin.CurrentItem;
			}
		}

        /// <summary>
        /// Scales the player's Position against the item's Duration using the constant 356000.
        /// Example: Position 178000 with Duration 240 gives 178000 * 240 / 356000 = 120, and
        /// setting 120 gives back 178000. The setter does nothing for a zero duration, which avoids
        /// dividing by zero.
        /// </summary>
        public override long TrackPosition
        {
            get 
            {
                MBItem item = this.Plugin.CurrentItem;
                if (item == null)
                    return 0;

                return winamp.Position * item.Duration / 356000L;
            }
            set 
            {
                MBItem item = this.Plugin.CurrentItem;
                if (item != null && item.Duration > 0)
                    winamp.Position = (int)(value * 356000L / item.Duration);
            }
        }

        public override void Pause()
        {
            winamp.Pause();
        }

        /// <summary>
        /// Only a player state of 1 counts as playing; the setter calls Pause or Play only when the
        /// state must change.
        /// </summary>
        public override bool PlayState
        {
            get
            {
                return winamp.PlayState == 1;
            }
            set
            {
                if (winamp.PlayState == 1 && !value)
                    winamp.Pause();
                else if (winamp.PlayState != 1 && value)
                    winamp.Play();
            }
        }

        public override void PreviousTrack()
        {
            winamp.Previous();
        }

        public override void Play()
        {
            winamp.Play();
        }

        public override void NextTrack()
        {
            winamp.Skip();
        }

        /// <summary>
        /// Continuous play maps directly to the player's repeat flag.
        /// </summary>
        public override bool ContinuousState
        {
            get
            {
                return winamp.Repeat;
            }
            set
            {
                winamp.Repeat = value;
            }
        }

		public override void Stop()
		{
			winamp.StopPlayback();			
		}


        public override bool ShuffleState
        {
            get
            {
                return winamp.Shuffle;
            }
            set
            {
                winamp.Shuffle = value;
            }
        }

        /// <summary>
        /// Converts between percent and the raw 0-255 level with integer division, so values
        /// truncate. Example: setting 50 stores 127, which reads back as 12700 / 255 = 49.
        /// </summary>
        public override int Volume
        {
            get
            {
                return winamp.Volume * 100 / 255;
            }
            set
            {
                winamp.Volume = (byte)(value * 255 / 100);
            }
        }

        /// <summary>
        /// Scales percent against a panning of up to 127 in float, then truncates toward zero.
        /// Example: panning 64 reads as 50, and setting 50 stores 63.
        /// </summary>
        public override int Balance
        {
            get
            {
                return (int)((float) winamp.Panning * 100 / 127);
            }
            set
            {
                winamp.Panning = (int)((float)value * 127 / 100);
            }
        }
    }
}
