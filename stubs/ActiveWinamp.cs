// Stand-in for the WinAmp player program and its ActiveWinamp automation types, which are not here:
// a plain player that keeps its library (from MEDIA_LIBRARY, see MediaLibraryFile) and its state in
// memory and plays nothing. Only the members that the WinAmp bridge calls are here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Stubs;

namespace ActiveWinamp
{
	public interface Application
	{
		Playlist Playlist { get; }
		MediaLibrary MediaLibrary { get; }
		void Play();
		void Pause();
		void StopPlayback();
		void Skip();
		void Previous();
		/// <summary>1 playing, 3 paused, 0 stopped.</summary>
		int PlayState { get; }
		/// <summary>Progress through the current track, from 0 to 356000.</summary>
		int Position { get; set; }
		byte Volume { get; set; }
		/// <summary>From -127 (left) to 127 (right).</summary>
		int Panning { get; set; }
		bool Repeat { get; set; }
		bool Shuffle { get; set; }
	}

	public class ApplicationClass : Application
	{
		private readonly Playlist playlist = new Playlist();
		private readonly MediaLibrary library;

		/// <summary>Starts the player: reads the library and opens the main window, "Winamp v1.x".</summary>
		public ApplicationClass()
		{
			library = new MediaLibrary(MediaLibraryFile.Load().Select(t => new MediaItem(playlist, t)).ToList());
			MediaLibraryFile.OpenWindow("Winamp v1.x");
		}

		public Playlist Playlist { get { return playlist; } }
		public MediaLibrary MediaLibrary { get { return library; } }
		public int PlayState { get; private set; }
		public int Position { get; set; }
		public byte Volume { get; set; }
		public int Panning { get; set; }
		public bool Repeat { get; set; }
		public bool Shuffle { get; set; }

		public void Play() { PlayState = 1; }

		public void Pause()
		{
			if(PlayState != 0)
				PlayState = PlayState == 1 ? 3 : 1;
		}

		public void StopPlayback()
		{
			PlayState = 0;
			Position = 0;
		}

		public void Skip() { Move(1); }
		public void Previous() { Move(-1); }

		private void Move(int step)
		{
			int next = playlist.Position + step;
			if(next >= 1 && next <= playlist.Count)
			{
				playlist.Position = next;
				Position = 0;
			}
		}
	}

	/// <summary>The current list. Position and the indexer count from 1; Position is 1 when the list is empty.</summary>
	public class Playlist
	{
		internal readonly List<MediaItem> Items = new List<MediaItem>();
		private int position = 1;

		public int Count { get { return Items.Count; } }
		public int Position { get { return position; } set { position = value; } }
		public MediaItem this[int index] { get { return Items[index - 1]; } }

		public void Clear()
		{
			Items.Clear();
			position = 1;
		}

		public void DeleteIndex(int index)
		{
			Items.RemoveAt(index - 1);
			if(index < position)
				position--;
		}

		/// <summary>Inserts at a 0-based index; the entry that was current stays current.</summary>
		internal void Insert(int index, MediaItem item)
		{
			index = Math.Max(0, Math.Min(index, Items.Count));
			if(Items.Count > 0 && index < position)
				position++;
			Items.Insert(index, item);
		}
	}

	public class MediaItem
	{
		private readonly Playlist playlist;
		private readonly Track track;

		internal MediaItem(Playlist playlist, Track track)
		{
			this.playlist = playlist;
			this.track = track;
		}

		public int DbIndex { get { return track.Key; } }
		public string Title { get { return track.Title; } }
		public string Artist { get { return track.Artist; } }
		public string Album { get { return track.Album; } }
		public string Genre { get { return track.Genre; } }
		public string Filename { get { return track.Filename; } }
		public int Track { get { return track.TrackNumber; } }
		/// <summary>Seconds.</summary>
		public int Length { get { return track.Duration; } }
		public byte Rating { get; set; }

		/// <summary>Appends to the current list.</summary>
		public void Enqueue() { playlist.Insert(playlist.Count, this); }

		/// <summary>Inserts into the current list at a 0-based index.</summary>
		public void Insert(int index) { playlist.Insert(index, this); }

		internal string Field(string name)
		{
			switch(name.ToLowerInvariant())
			{
				case "album": return Album;
				case "artist": return Artist;
				case "title": return Title;
				case "genre": return Genre;
				case "filename": return Filename;
			}
			throw new ArgumentException("Unknown field in query: " + name);
		}
	}

	public class MediaLibrary
	{
		private static readonly Regex Term = new Regex(@"(?:\b(and|or)\s+)?(\w+)\s*(=|has)\s*""([^""]*)""", RegexOptions.IgnoreCase);
		private readonly List<MediaItem> items;

		internal MediaLibrary(List<MediaItem> items)
		{
			this.items = items;
		}

		public MediaItem GetItem(string filename)
		{
			return items.FirstOrDefault(i => i.Filename == filename);
		}

		/// <summary>
		/// Terms `field = "value"` (equal) and `field has "value"` (contains), both ignoring case, joined
		/// by and (first) and or; an empty query matches every track. The matches come last-added first,
		/// in an array whose lower bound is 1.
		/// </summary>
		public object RunQueryArray(string query)
		{
			List<List<Func<MediaItem, bool>>> alternatives = new List<List<Func<MediaItem, bool>>> { new List<Func<MediaItem, bool>>() };
			foreach(Match m in Term.Matches(query))
			{
				if(m.Groups[1].Value.Equals("or", StringComparison.OrdinalIgnoreCase))
					alternatives.Add(new List<Func<MediaItem, bool>>());
				string field = m.Groups[2].Value, value = m.Groups[4].Value;
				if(m.Groups[3].Value == "=")
					alternatives.Last().Add(i => string.Equals(i.Field(field), value, StringComparison.OrdinalIgnoreCase));
				else
					alternatives.Last().Add(i => i.Field(field).IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0);
			}
			MediaItem[] matches = items.Where(i => alternatives.Any(terms => terms.All(t => t(i)))).Reverse().ToArray();
			Array result = Array.CreateInstance(typeof(MediaItem), new[] { matches.Length }, new[] { 1 });
			for(int i = 0; i < matches.Length; i++)
				result.SetValue(matches[i], i + 1);
			return result;
		}
	}
}
