using System.Windows.Forms;

namespace com.Jallalia.MediaBridge
{
	/// <summary>
	/// How a host asks for items to be played. The bridges name the same request differently, so
	/// the other names are aliases of one value each.
	/// </summary>
	public enum PlayMode
	{
		/// <summary>Start afresh and play; on "Playing Now", play that entry.</summary>
		New,
		Replace = New,
		Play = New,
		/// <summary>Add after the last entry.</summary>
		End,
		Append = End,
		/// <summary>Add after the current entry.</summary>
		Next,
		QueueNext = Next,
		/// <summary>Add at the start.</summary>
		Start,
		QueueNow = Start,
		/// <summary>On "Playing Now", remove that entry.</summary>
		Remove
	}

	public enum PlaylistAddPosition
	{
		End,
		Next
	}

	public enum ImageSize
	{
		File
	}

	/// <summary>
	/// A bridge to one media player, as loaded by the host.
	/// </summary>
	public interface MBBridge
	{
		string Name {get;}
		bool UseCache {get;}
		bool Initialize(Form parent);
		void Uninitialize();
		void RefreshCache();
		MBInstance CreateInstance();
	}

	public interface MBInstance
	{
		void Close();
		int ZoneCount {get;}
		MBZone CurrentZone {get;set;}
		MBZone GetZone(int zone);
		bool SetZone(string zone);
		void NextZone();
		void PreviousZone();
		MBItem[] GetLibrary(string path);
		MBItem GetLibraryItem(string path);
		void FillGAC(ref MBItem[] items, string path, ref int start, ref int gac_count, ref int count);
		MBItem[] SearchLibrary(string query);
		MBUserPlaylist[] GetUserPlaylists();
		MBUserPlaylist GetUserPlaylist(string name, bool create);
	}

	public interface MBZone
	{
		string Name {get;}
		MBPlayback Playback {get;}
		MBMixer Mixer {get;}
		bool PlayFile(string path, PlayMode mode, int param);
		bool PlayLibrary(string path, int which, PlayMode mode);
		MBItem CurrentItem {get;}
		MBItem[] CurrentPlaylist {get;}
		int CurrentPlaylistLength {get;}
		int PlaylistPosition {get;set;}
		MBItem GetCurrentPlaylistItem(int number);
	}

	public interface MBPlayback
	{
		void Play();
		void Pause();
		void Stop();
		void NextTrack();
		void PreviousTrack();
		bool PlayState {get;set;}
		long TrackPosition {get;set;}
		bool ContinuousState {get;set;}
	}

	public interface MBMixer
	{
		bool ShuffleState {get;set;}
		int Volume {get;set;}
		bool Mute {get;set;}
		int Balance {get;set;}
		bool EQOn {get;set;}
		int EQBandCount {get;}
		int GetEQBand(int band);
		void SetEQBand(int band, int val);
	}

	public interface MBItem
	{
		string Name {get;}
		string Artist {get;}
		string Album {get;}
		string Filename {get;}
		string UniqueKey {get;}
		string AlbumCover {get;}
		bool IsFile {get;}
		long Duration {get;}
		int Rating {get;set;}
		string this[string param] {get;}
		string GetAlbumCover(ImageSize size);
	}

	public interface MBPlaylist
	{
		MBItem[] Items {get;}
		MBItem this[int index] {get;}
		bool Play(PlayMode mode);
		bool Play(PlayMode mode, int number);
	}

	public interface MBUserPlaylist
	{
		string Name {get;set;}
		void Add(MBItem[] items, PlaylistAddPosition position);
		void Remove(MBItem[] items);
	}
}
