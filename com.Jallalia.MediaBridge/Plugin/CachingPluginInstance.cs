/*
 * Presents a media player's library from a local Jet database cache as a tree of paths, and turns
 * those paths into playlists to play. CachingPlugin builds the cache: RefreshCache drops and
 * recreates the track, genre, artist, album and settings tables, and Cache fills them from
 * GetItemsToCache, writing each genre, artist and album once per run. CachingPluginInstance opens
 * the same database file and answers GetLibrary, GetLibraryItem, SearchLibrary and PlayLibrary
 * from it, handing track lookups and playlists to abstract methods in subclasses. Paths are
 * backslash-separated and rooted at "Media Library" or "Playlists". An album name shared by
 * several artists carries a " --[artist]" suffix that later lookups split back apart.
 */
using System;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Text.RegularExpressions;
using ADOX;

using System.Windows.Forms;


using Timer=System.Timers.Timer;

namespace com.Jallalia.MediaBridge.Plugin
{
	/// <summary>
	/// Acts as its own single zone, playback and mixer. The connection opened in the constructor
	/// stays open until Close is called.
	/// </summary>
	public abstract class CachingPluginInstance : MBInstance, MBZone, MBPlayback, MBMixer
	{
		protected OleDbConnection connection;
		/// <summary>
		/// Stored in place of empty genre, artist and album values when caching, and turned back
		/// into an empty string when some track paths are resolved.
		/// </summary>
		public static string UnknownString = "(Unknown)";
		/// <summary>
		/// Set by CachingPlugin.OpenCache to an image_cache folder under the application startup
		/// path, and null until then.
		/// </summary>
		public static string ImageCacheDirectory = null;
		public abstract MBPlaylist GetTracksForAlbum(string album);
		public abstract MBPlaylist GetTracksForArtistAlbum(string artist, string album);
		public abstract MBPlaylist GetTracksForGenreAlbum(string genre, string album);
		public abstract MBPlaylist GetTracksForGenreArtistAlbum(string genre, string artist, string album);
		public abstract string[] GetPlaylists();
		public abstract MBPlaylist GetPlaylist(string name);
		public abstract bool RemovePlaylistFile(int which);
		public abstract bool PlayFile(string path, PlayMode mode, int param);
		public abstract MBItem CurrentItem {get;}
		public abstract MBItem GetCurrentPlaylistItem(int number);
		public abstract int PlaylistPosition{get;set;}
		public abstract int CurrentPlaylistLength{get;}
		public abstract MBItem [] CurrentPlaylist{get;}
		/// <summary>
		/// Holds one row from a query whose columns are, by position, artist, name and cover. A
		/// null name or artist becomes an empty string, while a null cover stays null.
		/// </summary>
		private class Item
		{
			public string cover,name,artist;
			public Item(OleDbDataReader reader)
			{
				cover=null;
				if(!reader.IsDBNull(2))
					cover = reader.GetString(2);
				
				name= null;
				if(!reader.IsDBNull(1))
					name = reader.GetString(1);
				else
					name="";

				artist= null;
				if(!reader.IsDBNull(0))
					artist = reader.GetString(0);
				else
					artist="";
			}
		}

		protected MBItem[] GetItemsForQuery(string query)
		{
			return GetItemsForQuery(query, null);
		}

		/// <summary>
		/// Builds display items from a three-column query, binding value as its single positional
		/// parameter when it is given.
		/// </summary>
		protected MBItem[] GetItemsForQuery(string query, string value)
		{
			OleDbCommand command = connection.CreateCommand();
			command.CommandText = query;
			if(value != null)
				command.Parameters.AddWithValue("value", value);
			OleDbDataReader reader = command.ExecuteReader();
			ArrayList list = new ArrayList();
			// Counts how many rows were kept for each name, so that names shared by more than one
			// row can be labelled with their artist.
			Hashtable nameCounts = new Hashtable();
			while(reader.Read())
			{
				Item item = new Item(reader);
				// A repeated name is kept as a further row unless it is the unknown marker. All
				// (Unknown) rows therefore collapse into the first one, and its count stays 1.
				if(nameCounts.ContainsKey(item.name))
				{
					if(!item.name.Equals(CachingPluginInstance.UnknownString))
					{
						list.Add(item);
						nameCounts[item.name] = (int) nameCounts[item.name] + 1;
					}
				}
				else
				{
					nameCounts.Add(item.name, 1);
					list.Add(item);
				}
			}
			reader.Close();
			MBItem[] items = new MBItem[list.Count];
			for(int i=0;i<list.Count;i++)
			{
				Item item = (Item) list[i];
				// Example: rows (A, Hits) and (B, Hits) give "Hits --[A]" and "Hits --[B]", while
				// a single (C, Live) stays "Live". For the genre and artist queries the first
				// column repeats the name, so a duplicate would read like "Rock --[Rock]".
				if((int)nameCounts[item.name] > 1)
				{
					items[i] = new MBStringItem(item.name + " --[" + item.artist + "]", item.cover);
				}
				else
				{
					items[i] = new MBStringItem(item.name, item.cover);
				}
			}
			return items;
		}

		/// <summary>
		/// This and the other EQ, playback and mixer members below return neutral values and ignore
		/// writes unless a subclass overrides them.
		/// </summary>
		public virtual int GetEQBand(int band)
		{
			return 0;
		}

		public virtual void SetEQBand(int band, int val)
		{
		}

		/// <summary>
		/// The name column is selected twice so that it fills both the artist and the name
		/// positions that GetItemsForQuery reads.
		/// </summary>
		public virtual MBItem[] GetGenreItems()
		{
			return GetItemsForQuery("select name,name,cover from genre order by name");
		}

		public virtual MBItem[] GetArtistItems()
		{
			return GetItemsForQuery("select name,name,cover from artist order by name");
		}

		public virtual MBItem[] GetAlbumItems()
		{
			// Albums are listed as artist, album, cover rows, so an album title shared by several
			// artists gets the artist suffix.
			return GetItemsForQuery("select distinct(artist),album,cover from album order by album");
		}

		public virtual MBItem[] GetGenreAlbumItems(string genre)
		{
			return GetItemsForQuery("select distinct(artist),album,cover from album where genre = ? order by album", genre);
		}

		public virtual MBItem[] GetArtistAlbumItems(string artist)
		{
			return GetItemsForQuery("select distinct(artist),album,cover from album where artist = ? order by album", artist);
		}

		public CachingPluginInstance()
		{
			// Uses the same relative file as CachingPlugin.OpenCache; both must point at the same
			// database. If opening fails, a message is shown and the error is passed on to the
			// caller.
			connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0; Data Source=cache.mdb");
			try
			{
				connection.Open();
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.ToString());
				throw;
			}
		}

		public void Close()
		{
			connection.Close();
		}

		/// <summary>
		/// Only one zone exists. CurrentZone, GetZone, Mixer and Playback all return this instance,
		/// and setting CurrentZone does nothing.
		/// </summary>
		public virtual int ZoneCount
		{
			get
			{
				return 1;
			}
		}

		public virtual MBZone CurrentZone
		{
				set
				{
				}

				get
				{
					return this;
				}
		}
		public virtual MBZone GetZone(int zone)
		{
			return this;
		}

		public virtual bool SetZone(string zone)
		{
			return false;
		}

		public virtual MBUserPlaylist[] GetUserPlaylists()
		{
			return new MBUserPlaylist[0];
		}

		public virtual MBUserPlaylist GetUserPlaylist(string name, bool create)
		{
			// dont support user playlists in DB cache
			return null;
		}

		/// <summary>
		/// Only a three-part path whose middle part is Albums is looked up in the album table. Any
		/// other path gives an item named after its last part, with no values.
		/// </summary>
		public virtual MBItem GetLibraryItem(string path)
		{
			string[] tokens = path.Split('\\');
			if(tokens.Length == 3 && tokens[1].Equals("Albums"))
			{
				OleDbCommand command = connection.CreateCommand();
				int pos = tokens[2].IndexOf(" --[");
				if(pos >= 0)
				{
					// Splits "Name --[Artist]" back apart. For "Hits --[Abba]", pos is 4, the
					// artist starts at 8 and runs 13-4-5 = 4 characters giving "Abba", and the
					// album is "Hits".
					string artist = tokens[2].Substring(pos + 4, tokens[2].Length - pos - 5);
					string album = tokens[2].Substring(0, pos);
					command.CommandText = "select genre,artist,album,cover from album where artist = ? and album = ?";
					command.Parameters.AddWithValue("artist", artist);
					command.Parameters.AddWithValue("album", album);
				}
				else
				{
					command.CommandText = "select genre,artist,album,cover from album where album = ?";
					command.Parameters.AddWithValue("album", tokens[2]);
				}
				// Only the first matching row is used. With no match, the item keeps just its name
				// and no values.
				OleDbDataReader reader = command.ExecuteReader();
				MBStringItem item = new MBStringItem(tokens[2]); 
				if(reader.Read())
				{
					string cover = null;
					if(!reader.IsDBNull(3))
						cover = reader.GetString(3);
					item = new MBStringItem(tokens[2],cover); 
					item.AddValue("Genre",reader.GetString(0));
					item.AddValue("Artist",reader.GetString(1));
					item.AddValue("Album",reader.GetString(2));
				}
				reader.Close();
				return item;
			}
			else
			{
				return new MBStringItem(tokens[tokens.Length-1]);
			}
		}
	
		public virtual MBItem[] SearchLibrary(string q)
		{
			// Example: q "abba" gives "%ABBA%", and applying ucase to each column makes the match
			// ignore case.
			string pattern = "%" + q.ToUpper() + "%";
			OleDbCommand command = connection.CreateCommand();
			command.CommandText = "select genre,artist,album,name,filename from track where ucase(genre) like ? or ucase(artist) like ? or ucase(album) like ? or ucase(name) like ?";
			// OleDb binds ? placeholders by position, so the same pattern is added once for each
			// of the four columns, in the order they appear.
			command.Parameters.AddWithValue("genre", pattern);
			command.Parameters.AddWithValue("artist", pattern);
			command.Parameters.AddWithValue("album", pattern);
			command.Parameters.AddWithValue("name", pattern);
			OleDbDataReader reader = command.ExecuteReader();
			ArrayList items = new ArrayList();
			while(reader.Read())
			{
				// Columns are read by index in select order: genre 0, artist 1, album 2, name 3,
				// filename 4. The track name becomes the item name.
				MBStringItem item  = new MBStringItem(reader.GetString(3));
				item.AddValue("Genre",reader.GetString(0));
				item.AddValue("Artist",reader.GetString(1));
				item.AddValue("Album",reader.GetString(2));
				item.AddValue("Filename",reader.GetString(4));
				items.Add(item);
			}
			reader.Close();
			MBItem[] ret = new MBItem[items.Count];
			items.CopyTo(ret);
			return ret;
		}

		/// <summary>
		/// A window of GetLibrary(path), clamped to the end, then to zero, then to the count.
		/// </summary>
		public virtual void FillGAC(ref MBItem[] items, string path, ref int start, ref int gac_count, ref int count)
		{
			// Example with 10 entries: start 8 and gac_count 5 move start to 5 and copy entries 5
			// to 9. With 3 entries, start 0 and gac_count 5 give start -2, then 0, and gac_count
			// 3. count is always set to the full length.
			MBItem[] all = GetLibrary(path);
			count = all.Length;
			if(start + gac_count >= count)
				start = count - gac_count;
			if(start < 0)
				start = 0;
			if(gac_count > count)
				gac_count = count;
			items = new MBItem[gac_count];
			Array.Copy(all, start, items, 0, gac_count);
		}

		/// <summary>
		/// Resolves a backslash path by its depth and parts. One part lists the roots, the
		/// categories or the playlist names. Two parts list a playlist or a category. Three parts
		/// list an album's tracks, or the albums of an artist or genre. Four parts list the tracks
		/// of one album within an artist or genre. Any other path, or an unknown category, gives an
		/// empty array.
		/// </summary>
		public virtual MBItem[] GetLibrary(string path)
		{
			string[] tokens = path.Split('\\');
			MBItem[] ret = new MBStringItem[0];
			if(tokens.Length == 1)
			{
				if(tokens[0].Equals("Media Library"))
				{
					ret = new MBStringItem[3];
					ret[0] = new MBStringItem("Albums");
					ret[1] = new MBStringItem("Artists");
					ret[2] = new MBStringItem("Genres");
				}
				else if(tokens[0].Equals("Playlists"))
				{
					string[] playlists = GetPlaylists();
					ret = new MBStringItem[playlists.Length];
					for(int i=0;i<playlists.Length;i++)
					{
						ret[i] = new MBStringItem(playlists[i]);
					}
				}
				else
				{
					// Any single-part path other than the two named roots, an empty string
					// included, returns the two root entries.
					ret = new MBStringItem[2];
					ret[0] = new MBStringItem("Media Library");
					ret[1] = new MBStringItem("Playlists");

				}

			}
			else if (tokens.Length == 2 && tokens[0].Equals("Playlists"))
			{
				MBPlaylist playlist = GetPlaylist(tokens[1]);
				if(playlist != null)
					ret = playlist.Items;
			}
			else if(tokens.Length == 2 && tokens[0].Equals("Media Library"))
			{
				switch(tokens[1])
				{
					case "Albums":
						return GetAlbumItems();
					
					case "Artists":
						return GetArtistItems();
					
					case "Genres":
						return GetGenreItems();
				}	
			}
			else if (tokens.Length == 3 && tokens[1].Equals("Albums"))
			{
				// Only the second part is checked, so any three-part path through Albums lands
				// here. The (Unknown) album is passed on as an empty album name.
				if(tokens[2].Equals(UnknownString))
				{
					ret = GetTracksForAlbum("").Items;
				}
				else
				{
					int pos = tokens[2].IndexOf(" --[");
					if(pos >= 0)
					{
						string artist = tokens[2].Substring(pos + 4, tokens[2].Length - pos - 5);
						string album = tokens[2].Substring(0, pos);
						ret = GetTracksForArtistAlbum(artist, album).Items;
					}
					else
						ret = GetTracksForAlbum(tokens[2]).Items;
				}

			}
			else if(tokens.Length == 4 && tokens[0].Equals("Media Library"))
			{
				// The path shape is Media Library\Artists or Genres\name\album. An (Unknown) name
				// or album becomes an empty string before the lookup.
				string type = tokens[1];
				if(tokens[2].Equals(UnknownString))
					tokens[2] = "";
				if(tokens[3].Equals(UnknownString))
					tokens[3] = "";
				// When the suffix is present, it replaces the path's artist under Artists. Under
				// Genres, the genre stays tokens[2] and the suffix supplies the artist.
				int pos = tokens[3].IndexOf(" --[");
				if(pos >= 0)
				{
					string artist = tokens[3].Substring(pos + 4, tokens[3].Length - pos - 5);
					string album = tokens[3].Substring(0, pos);
					switch(type)
					{
						case "Artists":
							ret = GetTracksForArtistAlbum(artist, album).Items;
							break;
						case "Genres":
							ret = GetTracksForGenreArtistAlbum(tokens[2], artist, album).Items;
							break;

					}

				}
				else
				{
					switch(type)
					{
						case "Artists":
							ret = GetTracksForArtistAlbum(tokens[2],tokens[3]).Items;
							break;
						case "Genres":
							ret = GetTracksForGenreAlbum(tokens[2],tokens[3]).Items;
							break;

					}
				}
			}
			else if(tokens.Length == 3 && tokens[0].Equals("Media Library") && !tokens[1].Equals("Albums"))
			{
				// Reached only at depth three under Artists or Genres, listing the albums for that
				// artist or genre. Here the (Unknown) name is passed unchanged.
				string type = tokens[1];
				switch(type)
				{
					case "Artists":
						ret = GetArtistAlbumItems(tokens[2]);
						break;
					
					case "Genres":
						ret = GetGenreAlbumItems(tokens[2]);
						break;
				}
			}
			return ret;
		}

		/// <summary>
		/// Follows GetLibrary's path rules but builds a playlist and plays it. which of -1 plays
		/// the whole playlist; any other value is passed to Play together with the mode.
		/// </summary>
		public virtual bool PlayLibrary(string path, int which, PlayMode mode)
		{
			MBPlaylist playlist = null;
			string[] tokens = path.Split('\\');

			// Acts on the player's current list directly. playlist stays null, so this branch
			// returns false after setting the position or removing the entry.
			if(tokens.Length == 1 && tokens[0].Equals("Playing Now"))
			{
				if(PlayMode.Play == mode)
					PlaylistPosition = which;
				else if(PlayMode.Remove == mode)
					RemovePlaylistFile(which);
			}
			else if(tokens.Length == 3 && tokens[1].Equals("Albums"))
			{
				if(tokens[2].Equals(UnknownString))
				{
					playlist = GetTracksForAlbum("");
				}
				else
				{
					int pos = tokens[2].IndexOf(" --[");
					if(pos >= 0)
					{
						string artist = tokens[2].Substring(pos + 4, tokens[2].Length - pos - 5);
						string album = tokens[2].Substring(0, pos);
						playlist = GetTracksForArtistAlbum(artist, album);
					}
					else
						playlist = GetTracksForAlbum(tokens[2]);
				}
			}
			else if(tokens.Length >= 2 && tokens[0].Equals("Playlists"))
			{
				// At any depth under Playlists, only the last part is used as the playlist name.
				playlist = GetPlaylist(tokens[tokens.Length-1]);
			}
			else if(tokens.Length == 4 && tokens[0].Equals("Media Library"))
			{
				string type = tokens[1];
				if(tokens[2].Equals(UnknownString))
					tokens[2] = "";
				if(tokens[3].Equals(UnknownString))
					tokens[3] = "";
				int pos = tokens[3].IndexOf(" --[");
				if(pos >= 0)
				{
					string artist = tokens[3].Substring(pos + 4, tokens[3].Length - pos - 5);
					string album = tokens[3].Substring(0, pos);
					switch(type)
					{
						case "Artists":
							playlist = GetTracksForArtistAlbum(artist, album);
							break;
						case "Genres":
							playlist = GetTracksForGenreArtistAlbum(tokens[2], artist, album);
							break;
					}
				
				}
				else
				{
					switch(type)
					{
						case "Artists":
							playlist = GetTracksForArtistAlbum(tokens[2],tokens[3]);
							break;
						case "Genres":
							playlist = GetTracksForGenreAlbum(tokens[2],tokens[3]);
							break;
					}
				}

			}
			else if(tokens.Length == 3 && tokens[0].Equals("Media Library") && !tokens[1].Equals("Albums"))
			{
				// For an artist or genre alone, null is passed as the album to the track lookups.
				string type = tokens[1];
				if(tokens[2].Equals(UnknownString))
					tokens[2] = "";

				switch(type)
				{
					case "Artists":
						playlist = GetTracksForArtistAlbum(tokens[2], null);
						break;
					
					case "Genres":
						playlist = GetTracksForGenreAlbum(tokens[2], null);
						break;
				}
			}

			if(playlist != null)
			{
				if(which==-1)
					return playlist.Play(mode);
				else
					return playlist.Play(mode,which);
			}
			else
				return false;
		}

		public void NextZone()
		{
		}

		public void PreviousZone()
		{
		}

		public virtual void Stop()
		{	
		}

		public virtual void Play()
		{
		}
		
		public virtual void Pause()
		{
		}

		public virtual void NextTrack()
		{
		}

		public virtual void PreviousTrack()
		{
		}

		public virtual long TrackPosition
		{
			get
			{
				return 0;
			}

			set
			{
			}
		}

		public virtual bool PlayState
		{
			get
			{
				return false;
			}

			set
			{
			}
		}

		public virtual bool ContinuousState
		{
			get
			{
				return false;
			}

			set
			{
			}
		}

		public virtual bool ShuffleState
		{
			get
			{
				return false;
			}

			set
			{
			}
		}

		public virtual bool EQOn
		{
			get
			{
				return false;
			}
	
			set
			{
			}
		}

		public virtual bool Mute
		{
			get
			{
				return false;
			}

			set
			{
			}
		}

		public virtual int Volume
		{
			get
			{
				return 0;
			}

			set
			{
			}
		}

		public virtual int EQBandCount
		{
			get
			{
				return 0;
			}
		}

		public virtual int Balance
		{
			get
			{
				return 0;
			}

			set
			{
			}
		}

        public string Name
		{
			get
			{
				return "Main Zone";
			}
		}

		
		public MBMixer Mixer
		{
			get
			{
				return this;
			}
		}

		public MBPlayback Playback
		{
			get
			{
				return this;
			}
		}
    }

	public abstract class CachingPlugin : MBBridge
	{
		public abstract string Name{get;}

		private OleDbConnection con;
		private Form parent;

		protected CachingPlugin()
		{
		}

		/// <summary>
		/// Reads the HidePlayer application setting. A missing value counts as 1, 0 gives false,
		/// and any other number gives true. Convert.ToInt64 throws on text that is not a number.
		/// </summary>
		public static bool ShouldHidePlayer
		{
			get
			{
				string val = System.Configuration.ConfigurationSettings.AppSettings["HidePlayer"];
				if(val == null)
					val = "1";
				if(Convert.ToInt64(val)==0)
					return false;
				return true;
			}
		}

		public bool UseCache
		{
			get
			{
				return true;
			}
		}

		public abstract MBInstance CreateInstance();
		protected abstract MBItem[] GetItemsToCache();



		protected bool OpenCache()
		{
			return OpenCache(true);
		}

		/// <summary>
		/// Sets and creates the image cache folder on each call. Returns true only when opening
		/// failed and a new database with fresh tables was created. It returns false both when an
		/// existing file opened and when opening failed with createOnError false, which leaves the
		/// connection closed.
		/// </summary>
		protected bool OpenCache(bool createOnError)
		{
			CachingPluginInstance.ImageCacheDirectory = Application.StartupPath + "\\image_cache";
			Directory.CreateDirectory(CachingPluginInstance.ImageCacheDirectory);
			con = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0; Data Source=cache.mdb");
			try
			{
				con.Open();
				return false;
			}
			catch(Exception)
			{
				if(!createOnError)
					return false;
				Catalog catalog = new Catalog();
				// Engine Type=5 makes ADOX create a Jet 4.0 format file.
				catalog.Create(@"Provider=Microsoft.Jet.OLEDB.4.0; Data Source=cache.mdb;Jet OLEDB:Engine Type=5");
				con.Open();
				CreateTables();
				return true;
			}	
		}
			
		/// <summary>
		/// Keeps the form so that Cache can position its progress window, so Initialize must run
		/// before RefreshCache. The open and close here only test whether the cache file opens;
		/// they never create it.
		/// </summary>
		public virtual bool Initialize(Form form)
		{
			parent = form;
			OpenCache(false);
			CloseCache();
			return true;
		}

		public virtual void Uninitialize()
		{
		}
	
		/// <summary>
		/// Opens or creates the database, then rebuilds and refills the tables. The connection is
		/// closed even if creation or caching throws.
		/// </summary>
		public void RefreshCache()
		{
			OpenCache();
			OleDbCommand command = con.CreateCommand();
			try
			{
				// Every refresh starts from empty tables, even right after OpenCache has just
				// created them. The first error ends the drops and is ignored; CreateTables then
				// fails on a table that is still there, and the connection is closed all the same.
				command.CommandText = "drop table track";
				command.ExecuteNonQuery();
				command.CommandText = "drop table genre";
				command.ExecuteNonQuery();
				command.CommandText = "drop table artist";
				command.ExecuteNonQuery();
				command.CommandText = "drop table album";
				command.ExecuteNonQuery();
				command.CommandText = "drop table settings";
				command.ExecuteNonQuery();
			}
			catch(Exception)
			{
			}
			try
			{
				CreateTables();
				Cache();
			}
			finally
			{
				CloseCache();
			}
		}

		/// <summary>
		/// Needs an open connection with none of the five tables present, since each create throws
		/// if its table already exists. The settings row records when the cache was built, and only
		/// a failure of that insert is traced and ignored.
		/// </summary>
		protected void CreateTables()
		{
			OleDbCommand command = con.CreateCommand();
			command.CommandText = "create table track (unique_key varchar(255) not null primary key, genre varchar(255),artist varchar(255), album varchar(255), name varchar(255), filename varchar(255), cover varchar(255))";
			command.ExecuteNonQuery();

			command.CommandText = "create table genre (name varchar(255),cover varchar(255))";
			command.ExecuteNonQuery();

			command.CommandText = "create table artist (name varchar(255),cover varchar(255))";
			command.ExecuteNonQuery();

			command.CommandText = "create table album (genre varchar(255),artist varchar(255),album varchar(255),cover varchar(255))";
			command.ExecuteNonQuery();

			command.CommandText = "create table settings (last_cache datetime)";
			command.ExecuteNonQuery();
			try
			{
				command.CommandText = "insert into settings values(now())";
				command.ExecuteNonQuery();
			}
			catch(Exception exception)
			{
				System.Diagnostics.Trace.WriteLine("Exception writing cache update time : " + exception.Message + exception.StackTrace);
			}
		}

		/// <summary>
		/// Match evaluator for the genre regex. Group 1 is the first letter of a word and is
		/// uppercased; group 2 is the rest of the word, or empty for one-letter words.
		/// </summary>
		public string CapitalizeWord(Match m)
		{ 
			return m.Groups[1].Value.ToUpper() + m.Groups[2].Value;
		}

		/// <summary>
		/// Pulls every item from the player and writes one track row per item. It also writes a
		/// genre, artist and album row the first time each is seen in this run, and advances the
		/// progress window once per item. Needs an open connection, empty tables and the parent
		/// form from Initialize.
		/// </summary>
		protected void Cache()
		{
			CacheProgress progress = new CacheProgress();
			progress.Location = parent.Location;
			progress.TopLevel = true;
			// Switching TopMost on and then off brings the window to the front once without
			// keeping it above other windows.
			progress.TopMost = true;
			progress.TopMost = false;
			progress.Show();
			progress.Update();
			progress.Message = "Requesting tracks from media player";
			try
			{
				MBItem[] items = GetItemsToCache();
				progress.Min = 0;
				progress.Max = items.Length;
				progress.StepSize = 1;
				progress.Message =  "Caching tracks into database";
				progress.Update();

				OleDbCommand trackCommand = con.CreateCommand();
				OleDbCommand genreCommand = con.CreateCommand();
				OleDbCommand artistCommand = con.CreateCommand();
				OleDbCommand albumCommand = con.CreateCommand();
				// OleDb binds these @ names by position, so each row's Parameters.Add calls must
				// follow the column order of the values list.
				trackCommand.CommandText = "insert into track (unique_key,genre,artist,album,name,filename,cover)  values(@unique_key,@genre,@artist,@album,@name,@filename,@cover)";
				genreCommand.CommandText = "insert into genre (name,cover) values(@name,@cover)";
				artistCommand.CommandText = "insert into artist (name,cover) values(@name,@cover)";
				albumCommand.CommandText = "insert into album (genre,artist,album,cover) values(@genre,@artist,@album,@cover)";
				Hashtable artists = new Hashtable();
				Hashtable albums = new Hashtable();
				Hashtable genres = new Hashtable();
				string albumKey;
				
				Regex wordRegex = new Regex(@"\b(\w)(\w+)?\b",RegexOptions.IgnoreCase);
      
				
				MatchEvaluator capitalizeWord= new MatchEvaluator( CapitalizeWord);
					  

				foreach(MBItem item in items)
				{
					// The track command is reused, and clearing it first stops parameters piling
					// up from the previous item. unique_key is added now and the other six
					// parameters after the lookup rows.
					trackCommand.Parameters.Clear();			
					trackCommand.Parameters.Add("unique_key",item.UniqueKey);
					string genre = item["Genre"];
					string artist = item.Artist;
					string album = item.Album;
					object cover;
					// Reading AlbumCover can throw. In that case the track is stored without a
					// cover rather than skipped.
					try
					{
						if(item.AlbumCover != null)
						{
							cover =item.AlbumCover;
						}
						else
							cover = DBNull.Value;
					}
					catch(Exception e1)
					{
						System.Diagnostics.Trace.WriteLine(string.Format("Error fetching album cover for {0} : {1}",album,e1.Message+e1.StackTrace));
						cover = DBNull.Value;
					}

					// The key joins the raw genre, artist and album, taken before the (Unknown)
					// substitution and genre casing below. For example, Rock, Abba and Gold give
					// "Rock_Abba_Gold".
					albumKey=genre+"_"+artist+"_"+album;

					if(cover == null)
						cover = DBNull.Value;
					if(genre == null || genre.Length == 0)
						genre = CachingPluginInstance.UnknownString;
					if(album == null || album.Length == 0)
						album = CachingPluginInstance.UnknownString;
					if(artist == null || artist.Length == 0)
						artist = CachingPluginInstance.UnknownString;
					// Genres are lowercased and then each word is capitalized. "hip HOP" and "Hip
					// hop" both become "Hip Hop" and share one genre row, and "r&b" becomes "R&B"
					// because & ends a word.
					genre=genre.ToLower();
					genre = wordRegex.Replace(genre, capitalizeWord);
					
					// The genre is marked as seen before its insert, so a failed insert is traced
					// and not retried for later tracks. Its row takes the cover of the first track
					// seen with it, and the artist and album blocks follow the same pattern.
					if(!genres.ContainsKey(genre))
					{
						try
						{
							genres.Add(genre,1);
							genreCommand.Parameters.Clear();			
							genreCommand.Parameters.Add("name",genre);
							genreCommand.Parameters.Add("cover",cover);
							genreCommand.ExecuteNonQuery();
						}
						catch(Exception exception)
						{
							System.Diagnostics.Trace.WriteLine(string.Format("Error inserting genre ({0}, {1}) : {2} {3}",genre,cover,exception.Message,exception.StackTrace));
						}
					}

					if(!artists.ContainsKey(artist))
					{
						try
						{
							artists.Add(artist,1);
							artistCommand.Parameters.Clear();			
							artistCommand.Parameters.Add("name",artist);
							artistCommand.Parameters.Add("cover",cover);
							artistCommand.ExecuteNonQuery();
						}
						catch(Exception exception)
						{
							System.Diagnostics.Trace.WriteLine(string.Format("Error inserting artist ({0}, {1}) : {2} {3}",artist,cover,exception.Message,exception.StackTrace));
						}
					}

					if(!albums.ContainsKey(albumKey))
					{
						try
						{
							albums.Add(albumKey,1);
							albumCommand.Parameters.Clear();			
							albumCommand.Parameters.Add("genre",genre);
							albumCommand.Parameters.Add("artist",artist);
							albumCommand.Parameters.Add("album",album);
							albumCommand.Parameters.Add("cover",cover);
							albumCommand.ExecuteNonQuery();
						}
						catch(Exception exception)
						{
							System.Diagnostics.Trace.WriteLine(string.Format("Error inserting album ({0},{1},{2},{3}) : {4} {5}",genre,artist,album,cover,exception.Message,exception.StackTrace));
						}
					}
					
					try
					{
						trackCommand.Parameters.Add("genre",genre);
						trackCommand.Parameters.Add("artist",artist);
						trackCommand.Parameters.Add("album",album);
						trackCommand.Parameters.Add("name",item.Name);
						trackCommand.Parameters.Add("filename",item.Filename);
						trackCommand.Parameters.Add("cover",cover);
						trackCommand.ExecuteNonQuery();
					}
					catch(Exception exception)
					{
						System.Diagnostics.Trace.WriteLine(string.Format("Error inserting track ({0},{1},{2},{3},{4},{5}) : {6} {7}",genre,artist,album,item.Name,item.Filename,cover,exception.Message,exception.StackTrace));
					}
					// The bar moves once per item whether or not that item's inserts succeeded,
					// reaching Max after the last item.
					progress.Increment(1);
					progress.Update();
				}
			}
			catch(Exception exc)
			{
				// Errors outside the per-row handlers, such as from GetItemsToCache, stop caching.
				// Rows already written stay, and the window is still hidden and disposed.
				System.Diagnostics.Trace.WriteLine(exc.ToString());
				MessageBox.Show("There was an error caching your media library, please send the NetRemoteServer.log file to support@vendor.example");
			}
			progress.Hide();
			progress.Dispose();
		}
	
		protected void CloseCache()
		{
			// con is null until OpenCache first runs, so this check lets CloseCache be called
			// before then.
			if(con != null)
			{
				con.Close();
			}
		}
	}
}
