// Stand-in for the JRMC player program and its MediaJukebox automation types, which are not here:
// a plain player that keeps its library (from MEDIA_LIBRARY, see MediaLibraryFile) and its state in
// memory and plays nothing. Only the members that the JRMC bridge calls are here.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;

namespace MediaJukebox
{
	public enum MJPlaybackStates { PLAYSTATE_STOPPED, PLAYSTATE_PAUSED, PLAYSTATE_PLAYING }
	public enum MJShowProgram { Show, Hide }
	public enum MJImageFileFlags { BestAvailable }

	public interface MJAutomation
	{
		void ShowProgram(int mode);
		MJVersionAutomation GetVersion();
		IMJZonesAutomation GetZones();
		IMJMixerAutomation GetMJMixer();
		IMJCurPlaylistAutomation GetCurPlaylist();
		IMJPlaybackAutomation GetPlayback();
		MJFilesAutomation Search(string text);
		MJPlaylistsAutomation GetPlaylists();
		MJViewItemAutomation GetViewItem(string path);
	}

	public interface IMJZonesAutomation
	{
		int GetNumberZones();
		string GetZoneName(int zone);
		int GetActiveZone();
		void SetActiveZone(int zone);
		IMJZoneAutomation GetZone(int zone);
	}

	public interface IMJZoneAutomation
	{
		IMJCurPlaylistAutomation GetCurPlaylist();
		IMJPlaybackAutomation GetPlayback();
		IMJMixerAutomation GetMixer();
	}

	public interface IMJCurPlaylistAutomation
	{
		void AddFile(string filename, int position);
		void RemoveFile(int index);
		void RemoveAllFiles();
		int GetNumberFiles();
		IMJFileAutomation GetFile(int index);
		int Position { get; set; }
		bool Continuous { get; set; }
		bool Shuffle { get; set; }
	}

	public interface IMJPlaybackAutomation
	{
		void Play();
		void Pause();
		void Stop();
		void Next();
		void Previous();
		int Position { get; set; }
		MJPlaybackStates State { get; }
	}

	public interface IMJMixerAutomation
	{
		int Volume { get; set; }
		bool Mute { get; set; }
		int Balance { get; set; }
		bool EQOn { get; set; }
		int GetEQBand(int band);
		void SetEQBand(int band, int value);
	}

	public interface IMJFileAutomation
	{
		string Filename { get; }
		string Name { get; }
		string Artist { get; }
		string Album { get; }
		int Duration { get; }
		int Rating { get; set; }
		int GetKey();
		string Get(string field, bool formatted);
		string GetImageFile(MJImageFileFlags flags);
	}

	public interface IMJFilesAutomation
	{
		int GetNumberFiles();
		IMJFileAutomation GetFile(int index);
	}

	public interface IMJViewItemAutomation
	{
		string GetName();
		int GetNumberChildren();
		IMJViewItemAutomation GetChild(int index);
		MJFilesAutomation GetFiles();
	}

	public class MJVersionAutomation
	{
		public int Major, Minor, Build;
	}

	public class MJAutomationClass : MJAutomation
	{
		private readonly List<MJFileAutomation> library;
		private readonly MJZonesAutomation zones;
		private readonly MJMixerAutomation mixer = new MJMixerAutomation();
		private readonly MJPlaylistsAutomation playlists;
		private readonly IntPtr window;

		/// <summary>Starts the player: reads the library and opens the main window, "MJFrame".</summary>
		public MJAutomationClass()
		{
			library = MediaLibraryFile.Load().Select(t => new MJFileAutomation(t)).ToList();
			zones = new MJZonesAutomation(library);
			playlists = new MJPlaylistsAutomation(this);
			window = MediaLibraryFile.OpenWindow("MJFrame");
		}

		internal List<MJFileAutomation> Library { get { return library; } }

		internal MJCurPlaylistAutomation ActivePlaylist { get { return zones.Active.Playlist; } }

		public void ShowProgram(int mode)
		{
			MediaLibraryFile.ShowWindowAsync(window, mode == (int) MJShowProgram.Hide ? 0 : 5);
		}

		/// <summary>From JRMC_VERSION, "major.minor.build", 11.0.244 when it is not set.</summary>
		public MJVersionAutomation GetVersion()
		{
			// Unlike the real automation, whose GetVersion reports the installed program's
			// version, this stub reads JRMC_VERSION and falls back to 11.0.244; a value without
			// three dot-separated integers makes int.Parse or the indexing throw.
			string[] v = (Environment.GetEnvironmentVariable("JRMC_VERSION") ?? "11.0.244").Split('.');
			return new MJVersionAutomation { Major = int.Parse(v[0]), Minor = int.Parse(v[1]), Build = int.Parse(v[2]) };
		}

		public IMJZonesAutomation GetZones() { return zones; }
		public IMJMixerAutomation GetMJMixer() { return mixer; }
		public IMJCurPlaylistAutomation GetCurPlaylist() { return zones.Active.Playlist; }
		public IMJPlaybackAutomation GetPlayback() { return zones.Active.Playback; }
		public MJPlaylistsAutomation GetPlaylists() { return playlists; }

		/// <summary>The files whose artist, album, title or genre holds the text, ignoring case.</summary>
		public MJFilesAutomation Search(string text)
		{
			Func<string, bool> has = s => s.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
			return new MJFilesAutomation(this, library.Where(f => has(f.Artist) || has(f.Album) || has(f.Name) || has(f.Get("Genre", true))));
		}

		/// <summary>
		/// Path levels are separated by backslashes: "" is the top, "Media Library" holds Albums,
		/// Artists and Genres, "Playlists" the playlists. Null for a path that names no view.
		/// </summary>
		public MJViewItemAutomation GetViewItem(string path)
		{
			Func<MJFileAutomation, string> album = f => f.Album, artist = f => f.Artist, genre = f => f.Get("Genre", true);
			MJViewItemAutomation root = new MJViewItemAutomation(this, "", library, new[] {
				new MJViewItemAutomation(this, "Media Library", library, new[] {
					new MJViewItemAutomation(this, "Albums", library, album),
					new MJViewItemAutomation(this, "Artists", library, artist, album),
					new MJViewItemAutomation(this, "Genres", library, genre, album) }),
				new MJViewItemAutomation(this, "Playlists", new MJFileAutomation[0], playlists.All.Select(p => new MJViewItemAutomation(this, p.Name, p.Files)).ToArray()) });
			MJViewItemAutomation view = root;
			foreach(string level in path.Split(new char[] {'\\'}, StringSplitOptions.RemoveEmptyEntries))
			{
				view = view.Children.FirstOrDefault(c => c.GetName() == level);
				if(view == null)
					return null;
			}
			return view;
		}
	}

	public class MJZonesAutomation : IMJZonesAutomation
	{
		private readonly MJZoneAutomation[] zones;
		private int active;

		internal MJZonesAutomation(List<MJFileAutomation> library)
		{
			// This stub always has exactly these two zones, "Player" and "Zone 2", each with its
			// own current playlist, playback and mixer, while the real program has whatever zones
			// its user has set up.
			zones = new[] { new MJZoneAutomation("Player", library), new MJZoneAutomation("Zone 2", library) };
		}

		internal MJZoneAutomation Active { get { return zones[active]; } }

		public int GetNumberZones() { return zones.Length; }
		public string GetZoneName(int zone) { return zones[zone].Name; }
		public int GetActiveZone() { return active; }
		public void SetActiveZone(int zone) { active = zone; }
		public IMJZoneAutomation GetZone(int zone) { return zones[zone]; }
	}

	public class MJZoneAutomation : IMJZoneAutomation
	{
		internal readonly string Name;
		internal readonly MJCurPlaylistAutomation Playlist;
		internal readonly MJPlaybackAutomation Playback;
		private readonly MJMixerAutomation mixer = new MJMixerAutomation();

		internal MJZoneAutomation(string name, List<MJFileAutomation> library)
		{
			Name = name;
			Playlist = new MJCurPlaylistAutomation(library);
			Playback = new MJPlaybackAutomation(Playlist);
		}

		public IMJCurPlaylistAutomation GetCurPlaylist() { return Playlist; }
		public IMJPlaybackAutomation GetPlayback() { return Playback; }
		public IMJMixerAutomation GetMixer() { return mixer; }
	}

	public class MJCurPlaylistAutomation : IMJCurPlaylistAutomation
	{
		private readonly List<MJFileAutomation> library;
		internal readonly List<MJFileAutomation> Files = new List<MJFileAutomation>();

		internal MJCurPlaylistAutomation(List<MJFileAutomation> library)
		{
			this.library = library;
		}

		public int Position { get; set; }
		public bool Continuous { get; set; }
		public bool Shuffle { get; set; }

		public void AddFile(string filename, int position)
		{
			Insert(Files, library, filename, position);
		}

		/// <summary>Inserts the library file with that filename into a list; a position past the end appends.</summary>
		internal static void Insert(List<MJFileAutomation> files, List<MJFileAutomation> library, string filename, int position)
		{
			MJFileAutomation file = library.FirstOrDefault(f => f.Filename == filename);
			if(file != null)
				files.Insert(Math.Max(0, Math.Min(position, files.Count)), file);
		}

		public void RemoveFile(int index)
		{
			Files.RemoveAt(index);
			if(index < Position)
				Position--;
		}

		public void RemoveAllFiles()
		{
			Files.Clear();
			Position = 0;
		}

		public int GetNumberFiles() { return Files.Count; }

		public IMJFileAutomation GetFile(int index)
		{
			return index >= 0 && index < Files.Count ? Files[index] : null;
		}
	}

	public class MJPlaybackAutomation : IMJPlaybackAutomation
	{
		private readonly MJCurPlaylistAutomation playlist;

		internal MJPlaybackAutomation(MJCurPlaylistAutomation playlist)
		{
			this.playlist = playlist;
		}

		/// <summary>Milliseconds into the current track.</summary>
		public int Position { get; set; }
		public MJPlaybackStates State { get; private set; }

		/// <summary>
		/// Play, Pause and Stop only change State and Position here; nothing is played, and
		/// Position never advances by itself as it does during real playback.
		/// </summary>
		public void Play() { State = MJPlaybackStates.PLAYSTATE_PLAYING; }

		public void Pause()
		{
			if(State == MJPlaybackStates.PLAYSTATE_PLAYING)
				State = MJPlaybackStates.PLAYSTATE_PAUSED;
			else if(State == MJPlaybackStates.PLAYSTATE_PAUSED)
				State = MJPlaybackStates.PLAYSTATE_PLAYING;
		}

		public void Stop()
		{
			State = MJPlaybackStates.PLAYSTATE_STOPPED;
			Position = 0;
		}

		public void Next() { Move(1); }
		public void Previous() { Move(-1); }

		private void Move(int step)
		{
			int next = playlist.Position + step;
			if(next >= 0 && next < playlist.GetNumberFiles())
			{
				playlist.Position = next;
				Position = 0;
			}
		}
	}

	public class MJMixerAutomation : IMJMixerAutomation
	{
		private readonly int[] bands = new int[10];

		/// <summary>
		/// These values are only stored and read back unchanged; setting them has no effect on any
		/// sound, unlike the real mixer.
		/// </summary>
		public int Volume { get; set; }
		public bool Mute { get; set; }
		public int Balance { get; set; }
		public bool EQOn { get; set; }
		public int GetEQBand(int band) { return bands[band]; }
		public void SetEQBand(int band, int value) { bands[band] = value; }
	}

	public class MJFileAutomation : IMJFileAutomation
	{
		private readonly Track track;

		internal MJFileAutomation(Track track)
		{
			this.track = track;
		}

		public string Filename { get { return track.Filename; } }
		public string Name { get { return track.Title; } }
		public string Artist { get { return track.Artist; } }
		public string Album { get { return track.Album; } }
		public int Duration { get { return track.Duration; } }
		public int Rating { get; set; }
		public int GetKey() { return track.Key; }

		/// <summary>A field of the file by its library name; "" for a field it has not.</summary>
		public string Get(string field, bool formatted)
		{
			switch(field)
			{
				case "Filename": return Filename;
				case "Name": return Name;
				case "Artist": return Artist;
				case "Album": return Album;
				case "Genre": return track.Genre;
				case "Duration": return Convert.ToString(Duration);
				case "Track #": return Convert.ToString(track.TrackNumber);
				case "Rating": return Convert.ToString(Rating);
			}
			return "";
		}

		public string GetImageFile(MJImageFileFlags flags) { return track.FolderImage(); }
	}

	public class MJFilesAutomation : IMJFilesAutomation
	{
		private readonly MJAutomationClass player;
		private readonly List<MJFileAutomation> files;

		internal MJFilesAutomation(MJAutomationClass player, IEnumerable<MJFileAutomation> files)
		{
			this.player = player;
			this.files = files.ToList();
		}

		public int GetNumberFiles() { return files.Count; }

		public IMJFileAutomation GetFile(int index)
		{
			return index >= 0 && index < files.Count ? files[index] : null;
		}

		/// <summary>Replaces the active zone's current playlist with these files and plays from start.</summary>
		public void Play(int start)
		{
			MJCurPlaylistAutomation playlist = player.ActivePlaylist;
			player.GetPlayback().Stop();
			playlist.RemoveAllFiles();
			playlist.Files.AddRange(files);
			playlist.Position = start;
			player.GetPlayback().Play();
		}
	}

	public class MJViewItemAutomation : IMJViewItemAutomation
	{
		private readonly MJAutomationClass player;
		private readonly string name;
		private readonly List<MJFileAutomation> files;
		internal readonly MJViewItemAutomation[] Children;

		internal MJViewItemAutomation(MJAutomationClass player, string name, IEnumerable<MJFileAutomation> files, MJViewItemAutomation[] children)
		{
			this.player = player;
			this.name = name;
			this.files = files.ToList();
			Children = children;
		}

		/// <summary>A view whose children group its files by the first level, theirs by the next, and so on.</summary>
		internal MJViewItemAutomation(MJAutomationClass player, string name, IEnumerable<MJFileAutomation> files, params Func<MJFileAutomation, string>[] levels)
			: this(player, name, files, levels.Length == 0 ? new MJViewItemAutomation[0] :
				files.GroupBy(levels[0]).OrderBy(g => g.Key).Select(g => new MJViewItemAutomation(player, g.Key, g, levels.Skip(1).ToArray())).ToArray())
		{
		}

		public string GetName() { return name; }
		public int GetNumberChildren() { return Children.Length; }
		public IMJViewItemAutomation GetChild(int index) { return Children[index]; }

		/// <summary>Every file below the view.</summary>
		public MJFilesAutomation GetFiles() { return new MJFilesAutomation(player, files); }
	}

	public class MJPlaylistsAutomation
	{
		private readonly MJAutomationClass player;
		internal readonly List<MJPlaylistAutomation> All = new List<MJPlaylistAutomation>();

		internal MJPlaylistsAutomation(MJAutomationClass player)
		{
			this.player = player;
		}

		public int GetNumberPlaylists() { return All.Count; }
		public MJPlaylistAutomation GetPlaylist(int index) { return All[index]; }

		/// <summary>A new, empty playlist; a null path puts it at the top.</summary>
		public MJPlaylistAutomation CreatePlaylist(string path, string name)
		{
			MJPlaylistAutomation playlist = new MJPlaylistAutomation(player, path ?? "", name);
			All.Add(playlist);
			return playlist;
		}
	}

	public class MJPlaylistAutomation
	{
		private readonly MJAutomationClass player;
		internal readonly List<MJFileAutomation> Files = new List<MJFileAutomation>();

		internal MJPlaylistAutomation(MJAutomationClass player, string path, string name)
		{
			this.player = player;
			Path = path;
			Name = name;
		}

		public string Name { get; set; }
		public string Path { get; private set; }

		public MJFilesAutomation GetFiles() { return new MJFilesAutomation(player, Files); }

		public void AddFile(string filename, int position)
		{
			MJCurPlaylistAutomation.Insert(Files, player.Library, filename, position);
		}

		public void RemoveFile(string filename)
		{
			Files.RemoveAll(f => f.Filename == filename);
		}
	}
}
