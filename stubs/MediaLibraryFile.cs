// Shared by the three player stand-ins: the library that a stand-in player holds, read from the
// tab-separated file named by the environment variable MEDIA_LIBRARY when the player starts.
using System;
using System.Collections.Generic;
using System.IO;

namespace Stubs
{
	public class Track
	{
		public int Key;
		public string Filename, Artist, Album, Genre, Title;
		public int Duration, TrackNumber;

		/// <summary>The Folder.jpg beside the file, or "" when there is none.</summary>
		public string FolderImage()
		{
			int last = Filename.LastIndexOfAny(new char[] {'\\', '/'});
			string image = last < 0 ? "Folder.jpg" : Filename.Substring(0, last + 1) + "Folder.jpg";
			return File.Exists(image) ? image : "";
		}
	}

	public static class MediaLibraryFile
	{
		/// <summary>
		/// One track a line: filename, artist, album, genre, title, duration in seconds, track
		/// number. Blank lines are skipped; Key numbers the tracks from 1.
		/// </summary>
		public static List<Track> Load()
		{
			string path = Environment.GetEnvironmentVariable("MEDIA_LIBRARY");
			List<Track> tracks = new List<Track>();
			if(string.IsNullOrEmpty(path))
				return tracks;
			foreach(string line in File.ReadAllLines(path))
			{
				if(line.Trim().Length == 0)
					continue;
				string[] f = line.Split('\t');
				if(f.Length < 7)
					throw new FormatException("MEDIA_LIBRARY line " + (tracks.Count + 1) + " has fewer than 7 fields: " + line);
				tracks.Add(new Track { Key = tracks.Count + 1, Filename = f[0], Artist = f[1], Album = f[2], Genre = f[3], Title = f[4], Duration = int.Parse(f[5]), TrackNumber = int.Parse(f[6]) });
			}
			return tracks;
		}

		/// <summary>Opens a player's main window in the user32 stand-in.</summary>
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		public static extern IntPtr OpenWindow(string className);

		[System.Runtime.InteropServices.DllImport("user32.dll")]
		public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
	}
}
