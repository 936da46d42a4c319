// Stand-in for Windows Media Player and its WMPLib automation types, which are not here: a plain
// player over the library in MEDIA_LIBRARY (see MediaLibraryFile) that keeps its state in memory and
// plays nothing. Only the members that the WMP bridge calls are here. WMPE.c hands a new player to
// the bridge through CreateForWindow.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Stubs;

namespace WMPLib
{
	/// <summary>
	/// The real WMPPlayState also has states such as transitioning, buffering, waiting, media ended
	/// and ready; this stub has only these four, so this player reports no other state.
	/// </summary>
	public enum WMPPlayState { wmppsUndefined, wmppsStopped, wmppsPaused, wmppsPlaying }

	/// <summary>The player as WMPE.dll returns it, a COM interface as in an interop assembly.</summary>
	[ComImport, Guid("3F2A8C1E-5B7D-4E19-9C6A-0D4B8E2F7A51"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IWMPPlayer4
	{
		IWMPPlaylist currentPlaylist { get; set; }
		IWMPMedia currentMedia { get; }
		WMPPlayState playState { get; }
		IWMPControls controls { get; }
		IWMPSettings settings { get; }
		bool isRemote { get; }
		IWMPPlayerApplication playerApplication { get; }
		IWMPMediaCollection mediaCollection { get; }
		IWMPPlaylistCollection playlistCollection { get; }
		IWMPPlaylist newPlaylist(string name, string url);
	}

	public interface IWMPMedia
	{
		string getItemInfo(string name);
		void setItemInfo(string name, string value);
		int attributeCount { get; }
		string getAttributeName(int index);
		string name { get; }
		/// <summary>Seconds.</summary>
		double duration { get; }
		bool get_isIdentical(IWMPMedia other);
	}

	public interface IWMPPlaylist
	{
		int count { get; }
		IWMPMedia this[int index] { get; }
		string name { get; set; }
		string getItemInfo(string name);
		void appendItem(IWMPMedia item);
		void insertItem(int index, IWMPMedia item);
		void removeItem(IWMPMedia item);
		void clear();
	}

	public interface IWMPPlaylistArray
	{
		int count { get; }
		IWMPPlaylist Item(int index);
	}

	public interface IWMPMediaCollection
	{
		IWMPPlaylist getByAttribute(string name, string value);
	}

	public interface IWMPPlaylistCollection
	{
		IWMPPlaylistArray getAll();
		IWMPPlaylistArray getByName(string name);
		IWMPPlaylist newPlaylist(string name);
	}

	public interface IWMPControls
	{
		void play();
		void pause();
		void stop();
		void next();
		void previous();
		void playItem(IWMPMedia item);
		/// <summary>Seconds into the current media.</summary>
		double currentPosition { get; set; }
	}

	public interface IWMPSettings
	{
		int volume { get; set; }
		bool mute { get; set; }
		int balance { get; set; }
		bool getMode(string mode);
		void setMode(string mode, bool value);
	}

	public interface IWMPPlayerApplication
	{
		void switchToPlayerApplication();
		void switchToControl();
	}

	public class WindowsMediaPlayerClass : IWMPPlayer4, IWMPControls, IWMPSettings, IWMPPlayerApplication, IWMPMediaCollection, IWMPPlaylistCollection
	{
		private readonly List<WMPMedia> library;
		private readonly List<WMPPlaylist> playlists = new List<WMPPlaylist>();
		private readonly Dictionary<string, bool> modes = new Dictionary<string, bool>();
		private readonly bool remote;
		private WMPPlaylist current = new WMPPlaylist("", "");

		/// <summary>A player made for a host window is remote: its own window opens only on request.</summary>
		public WindowsMediaPlayerClass(bool remote)
		{
			this.remote = remote;
			library = MediaLibraryFile.Load().Select(t => new WMPMedia(t)).ToList();
			WMPPlaylist all = new WMPPlaylist("All Music", "Auto");
			all.Items.AddRange(library);
			playlists.Add(all);
		}

		/// <summary>What WMPE.dll's GetWindowsMediaPlayer returns: a new player, as a COM interface pointer.</summary>
		public static IntPtr CreateForWindow(IntPtr hwnd)
		{
			return Marshal.GetComInterfaceForObject(new WindowsMediaPlayerClass(hwnd != IntPtr.Zero), typeof(IWMPPlayer4));
		}

		public IWMPPlaylist currentPlaylist
		{
			get { return current; }
			set
			{
				current = (WMPPlaylist) value;
				current.Position = 0;
			}
		}

		public IWMPMedia currentMedia
		{
			get { return current.count > 0 ? current[Math.Min(current.Position, current.count - 1)] : null; }
		}

		public WMPPlayState playState { get; private set; }
		public IWMPControls controls { get { return this; } }
		public IWMPSettings settings { get { return this; } }
		public bool isRemote { get { return remote; } }
		public IWMPPlayerApplication playerApplication { get { return this; } }
		public IWMPMediaCollection mediaCollection { get { return this; } }
		public IWMPPlaylistCollection playlistCollection { get { return this; } }

		/// <summary>
		/// The url argument is ignored here, so the playlist always starts empty and is not added
		/// to the player's collection, whereas Windows Media Player loads the playlist that a url
		/// names.
		/// </summary>
		public IWMPPlaylist newPlaylist(string name, string url)
		{
			return new WMPPlaylist(name, "");
		}

		public void play()
		{
			if(current.count > 0)
				playState = WMPPlayState.wmppsPlaying;
		}

		public void pause()
		{
			if(playState == WMPPlayState.wmppsPlaying)
				playState = WMPPlayState.wmppsPaused;
		}

		public void stop()
		{
			playState = WMPPlayState.wmppsStopped;
			currentPosition = 0;
		}

		public void next() { Move(current.Position + 1); }
		public void previous() { Move(current.Position - 1); }

		public void playItem(IWMPMedia item)
		{
			Move(current.Items.IndexOf((WMPMedia) item));
			play();
		}

		private void Move(int index)
		{
			if(index >= 0 && index < current.count)
			{
				current.Position = index;
				currentPosition = 0;
			}
		}

		public double currentPosition { get; set; }
		public int volume { get; set; }
		public bool mute { get; set; }
		public int balance { get; set; }

		public bool getMode(string mode)
		{
			bool value;
			return modes.TryGetValue(mode, out value) && value;
		}

		public void setMode(string mode, bool value) { modes[mode] = value; }

		/// <summary>Opens the player's own window, "WMPlayerApp".</summary>
		public void switchToPlayerApplication() { MediaLibraryFile.OpenWindow("WMPlayerApp"); }

		/// <summary>Back to a control in the host's window; the player's window stays until it is closed.</summary>
		public void switchToControl() { }

		/// <summary>The media whose attribute equals value, ignoring case.</summary>
		public IWMPPlaylist getByAttribute(string name, string value)
		{
			WMPPlaylist found = new WMPPlaylist("", "");
			found.Items.AddRange(library.Where(m => string.Equals(m.getItemInfo(name), value, StringComparison.OrdinalIgnoreCase)));
			return found;
		}

		public IWMPPlaylistArray getAll() { return new WMPPlaylistArray(playlists); }
		public IWMPPlaylistArray getByName(string name) { return new WMPPlaylistArray(playlists.Where(p => p.name == name).ToList()); }

		public IWMPPlaylist newPlaylist(string name)
		{
			WMPPlaylist playlist = new WMPPlaylist(name, "");
			playlists.Add(playlist);
			return playlist;
		}
	}

	public class WMPMedia : IWMPMedia
	{
		private readonly Track track;
		private readonly Dictionary<string, string> attributes;

		internal WMPMedia(Track track)
		{
			this.track = track;
			// Only these nine attributes exist in this stub, so getItemInfo gives "" for any other
			// name, including Title, for which Windows Media Player returns the track's title.
			attributes = new Dictionary<string, string> {
				{ "SourceURL", track.Filename }, { "WM/AlbumTitle", track.Album }, { "WM/AlbumArtist", track.Artist },
				{ "Author", track.Artist }, { "WM/Genre", track.Genre }, { "WM/TrackNumber", Convert.ToString(track.TrackNumber) },
				{ "MediaType", "audio" }, { "FileType", Path.GetExtension(track.Filename).TrimStart('.') }, { "UserRating", "0" } };
		}

		/// <summary>"" for an attribute the media has not.</summary>
		public string getItemInfo(string name)
		{
			string value;
			return attributes.TryGetValue(name, out value) ? value : "";
		}

		public void setItemInfo(string name, string value) { attributes[name] = value; }
		public int attributeCount { get { return attributes.Count; } }
		public string getAttributeName(int index) { return attributes.Keys.ElementAt(index); }
		public string name { get { return track.Title; } }
		public double duration { get { return track.Duration; } }
		/// <summary>
		/// Only the same object counts as identical here, whereas Windows Media Player compares the
		/// underlying media, so two objects for one file may be identical there.
		/// </summary>
		public bool get_isIdentical(IWMPMedia other) { return ReferenceEquals(this, other); }
	}

	public class WMPPlaylist : IWMPPlaylist
	{
		private readonly string type;
		internal readonly List<WMPMedia> Items = new List<WMPMedia>();
		/// <summary>The entry that a player playing this list is on.</summary>
		internal int Position;

		internal WMPPlaylist(string name, string type)
		{
			this.name = name;
			this.type = type;
		}

		public int count { get { return Items.Count; } }
		public IWMPMedia this[int index] { get { return Items[index]; } }
		public string name { get; set; }

		/// <summary>PlaylistType is "" for the user's own lists and "Auto" for those the player fills.</summary>
		public string getItemInfo(string name) { return name == "PlaylistType" ? type : ""; }

		public void appendItem(IWMPMedia item) { Items.Add((WMPMedia) item); }

		/// <summary>The entry that was current stays current.</summary>
		public void insertItem(int index, IWMPMedia item)
		{
			index = Math.Max(0, Math.Min(index, Items.Count));
			if(Items.Count > 0 && index <= Position)
				Position++;
			Items.Insert(index, (WMPMedia) item);
		}

		public void removeItem(IWMPMedia item)
		{
			int index = Items.IndexOf((WMPMedia) item);
			if(index < 0)
				return;
			Items.RemoveAt(index);
			if(index < Position)
				Position--;
		}

		public void clear()
		{
			Items.Clear();
			Position = 0;
		}
	}

	public class WMPPlaylistArray : IWMPPlaylistArray
	{
		private readonly List<WMPPlaylist> playlists;

		internal WMPPlaylistArray(List<WMPPlaylist> playlists)
		{
			this.playlists = playlists;
		}

		public int count { get { return playlists.Count; } }
		public IWMPPlaylist Item(int index) { return playlists[index]; }
	}
}
