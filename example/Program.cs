/*
 * Loads one media-player bridge, drives it from lines of standard input and prints what each call
 * returns. Main finds a concrete exported MBBridge type in the named assembly, initializes it on a
 * shown form, refreshes its cache when UseCache asks for it, and creates the one MBInstance that
 * every command uses. Each nonblank line is split on '|' and dispatched by Run to that instance,
 * its current zone, or the zone's playback and mixer. A failing command prints its exception
 * message and the loop goes on. At end of input or "quit" the instance is closed before the bridge
 * is uninitialized.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using com.Jallalia.MediaBridge;

namespace BridgeHost
{
	/// <summary>
	/// Does a host's part: loads the bridge assembly named on the command line from this program's
	/// folder, starts it on a small form, then reads commands from standard input, one a line with
	/// arguments separated by '|', and prints each result. See the README for the commands.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Set once in Main and read by Run for every command; only "refresh" goes to the bridge,
		/// the others go through instance.
		/// </summary>
		private static MBBridge bridge;
		private static MBInstance instance;

		public static int Main(string[] args)
		{
			// Exit code 2 for a wrong argument count, with nothing loaded, and 0 after a normal
			// run.
			if(args.Length != 1)
			{
				Console.Error.WriteLine("usage: BridgeHost <bridge assembly file>, e.g. com.Jallalia.MediaBridge.Plugin.WinAmp.dll");
				return 2;
			}
			// The path is resolved against this program's folder, not the working directory, so a
			// bare file name means the assembly beside BridgeHost.
			Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, args[0]));
			// First throws when no exported non-abstract type implements MBBridge; with several,
			// whichever GetExportedTypes lists first is used. Activator then needs a public
			// parameterless constructor.
			Type type = assembly.GetExportedTypes().First(t => typeof(MBBridge).IsAssignableFrom(t) && !t.IsAbstract);
			bridge = (MBBridge) Activator.CreateInstance(type);
			Form form = new Form { Text = bridge.Name, Width = 320, Height = 120 };
			form.Show();
			// The result of Initialize is only printed; the run goes on to the cache and
			// CreateInstance even when it is false.
			Console.WriteLine("Initialize: " + bridge.Initialize(form));
			if(bridge.UseCache)
				bridge.RefreshCache();
			instance = bridge.CreateInstance();
			string line;
			// Input ends at end of stream or at a line that trims to "quit"; the trimmed line is
			// what gets split, so "  pause  " runs pause.
			while((line = Console.ReadLine()) != null && line.Trim() != "quit")
			{
				if(line.Trim().Length == 0)
					continue;
				// Any exception from a command, such as IndexOutOfRangeException for a missing
				// argument or FormatException from a parse, is reported here and the next line is
				// read.
				try
				{
					Run(line.Trim().Split('|'));
				}
				catch(Exception e)
				{
					Console.WriteLine("error: " + e.Message);
				}
			}
			// The instance is closed before the bridge is uninitialized; only the second call has
			// its error caught and printed.
			instance.Close();
			try
			{
				bridge.Uninitialize();
			}
			catch(Exception e)
			{
				Console.WriteLine("error: " + e.Message);
			}
			return 0;
		}

		private static void Run(string[] a)
		{
			// Zone, playback and mixer are fetched anew for each command, so a "zone" switch takes
			// effect from the next line on.
			MBZone zone = instance.CurrentZone;
			MBPlayback playback = zone.Playback;
			MBMixer mixer = zone.Mixer;
			switch(a[0])
			{
				case "library": Print(instance.GetLibrary(a[1])); break;
				case "item":
					MBItem item = instance.GetLibraryItem(a[1]);
					Console.WriteLine(Describe(item));
					if(item != null)
						Console.WriteLine("cover: " + Field(() => item.AlbumCover));
					break;
				case "gac":
					MBItem[] items = null;
					// For "gac|path|start|count", start and count go in and, with total starting
					// at 0, come back through the ref arguments; the line printed shows them as
					// the bridge left them.
					int start = int.Parse(a[2]), count = int.Parse(a[3]), total = 0;
					instance.FillGAC(ref items, a[1], ref start, ref count, ref total);
					Console.WriteLine("start " + start + ", " + count + " of " + total);
					Print(items);
					break;
				case "search": Print(instance.SearchLibrary(a[1])); break;
				case "play":
					// "play" alone resumes playback; "play|path|which|mode" hands a library path,
					// an index and a PlayMode to the zone and prints the bool it returns.
					if(a.Length == 1)
						playback.Play();
					else
						Console.WriteLine(zone.PlayLibrary(a[1], int.Parse(a[2]), Mode(a[3])));
					break;
				case "playfile": Console.WriteLine(zone.PlayFile(a[1], Mode(a[2]), int.Parse(a[3]))); break;
				case "now":
					// Here and in "position" the current item is read first: WMP's PlaylistPosition looks up
					// the item that its CurrentItem read last.
					Print(zone.CurrentPlaylist);
					string currentItem = Describe(zone.CurrentItem);
					Console.WriteLine("position " + zone.PlaylistPosition + " of " + zone.CurrentPlaylistLength + ", current: " + currentItem);
					break;
				case "position":
					// The read lambda takes CurrentItem and discards it before returning
					// PlaylistPosition, keeping the order the comment above describes.
					Value(a, () => { MBItem read = zone.CurrentItem; return zone.PlaylistPosition; }, v => zone.PlaylistPosition = v, int.Parse);
					break;
				case "entry": Console.WriteLine(Describe(zone.GetCurrentPlaylistItem(int.Parse(a[1])))); break;
				case "pause": playback.Pause(); break;
				case "stop": playback.Stop(); break;
				case "next": playback.NextTrack(); break;
				case "previous": playback.PreviousTrack(); break;
				case "state": Value(a, () => playback.PlayState, v => playback.PlayState = v, bool.Parse); break;
				case "seek": Value(a, () => playback.TrackPosition, v => playback.TrackPosition = v, long.Parse); break;
				case "repeat": Value(a, () => playback.ContinuousState, v => playback.ContinuousState = v, bool.Parse); break;
				case "shuffle": Value(a, () => mixer.ShuffleState, v => mixer.ShuffleState = v, bool.Parse); break;
				case "volume": Value(a, () => mixer.Volume, v => mixer.Volume = v, int.Parse); break;
				case "mute": Value(a, () => mixer.Mute, v => mixer.Mute = v, bool.Parse); break;
				case "balance": Value(a, () => mixer.Balance, v => mixer.Balance = v, int.Parse); break;
				case "eq":
					if(a.Length > 1)
						mixer.EQOn = bool.Parse(a[1]);
					Console.WriteLine(mixer.EQOn + ", " + mixer.EQBandCount + " bands");
					break;
				case "band":
					if(a.Length > 2)
						mixer.SetEQBand(int.Parse(a[1]), int.Parse(a[2]));
					Console.WriteLine(mixer.GetEQBand(int.Parse(a[1])));
					break;
				case "zones":
					// GetZone makes the zone current, so the current one is chosen again afterwards.
					string current = zone.Name;
					Console.WriteLine(instance.ZoneCount + " zones, current: " + current);
					for(int i = 0; i < instance.ZoneCount; i++)
						Console.WriteLine("  " + i + " " + instance.GetZone(i).Name);
					instance.SetZone(current);
					break;
				case "zone":
					int index;
					if(a[1] == "next")
						instance.NextZone();
					else if(a[1] == "previous")
						instance.PreviousZone();
					else if(int.TryParse(a[1], out index))
						instance.CurrentZone = instance.GetZone(index);
					else if(!instance.SetZone(a[1]))
						Console.WriteLine("no zone " + a[1]);
					Console.WriteLine("current: " + instance.CurrentZone.Name);
					break;
				case "playlists":
					foreach(MBUserPlaylist playlist in instance.GetUserPlaylists())
						Console.WriteLine("  " + playlist.Name);
					break;
				// create is true here and in "add", so the bridge is asked to make a missing
				// playlist; "remove" and "rename" pass false. A null result prints "(none)".
				case "playlist": Console.WriteLine(instance.GetUserPlaylist(a[1], true)?.Name ?? "(none)"); break;
				case "add":
					instance.GetUserPlaylist(a[1], true).Add(instance.GetLibrary(a[2]), (PlaylistAddPosition) Enum.Parse(typeof(PlaylistAddPosition), a[3], true));
					break;
				case "remove": instance.GetUserPlaylist(a[1], false).Remove(instance.GetLibrary(a[2])); break;
				case "rename": instance.GetUserPlaylist(a[1], false).Name = a[2]; break;
				case "rate":
					MBItem entry = zone.GetCurrentPlaylistItem(int.Parse(a[1]));
					entry.Rating = int.Parse(a[2]);
					Console.WriteLine(entry.Rating);
					break;
				case "refresh": bridge.RefreshCache(); break;
				default: Console.WriteLine("unknown command: " + a[0]); break;
			}
		}

		/// <summary>Sets the value when the command has an argument, then reads it.</summary>
		private static void Value<T>(string[] a, Func<T> read, Action<T> set, Func<string, T> parse)
		{
			// Arguments after a[1] are ignored: "volume|50" sets 50 and then prints what the mixer
			// reads back, while "volume" only prints.
			if(a.Length > 1)
				set(parse(a[1]));
			Console.WriteLine(read());
		}

		private static PlayMode Mode(string name)
		{
			// Case is ignored and aliases share values, so "append" and "End" both give
			// PlayMode.End; Enum.Parse also takes a number such as "1", and an unknown name
			// throws, which the loop reports.
			return (PlayMode) Enum.Parse(typeof(PlayMode), name, true);
		}

		private static void Print(MBItem[] items)
		{
			// Each item is printed with its 0-based index in the array.
			for(int i = 0; i < items.Length; i++)
				Console.WriteLine("  " + i + " " + Describe(items[i]));
		}

		/// <summary>Name, artist, album and filename; a field that the item cannot give is left empty.</summary>
		private static string Describe(MBItem item)
		{
			if(item == null)
				return "(none)";
			// Each getter runs through Field, so one throwing getter empties only its own column:
			// an item whose Artist throws prints as "Title |  | Album | file".
			return string.Join(" | ", new Func<string>[] { () => item.Name, () => item.Artist, () => item.Album, () => item.Filename }.Select(Field));
		}

		private static string Field(Func<string> read)
		{
			try
			{
				// Both null and an exception become "", so an empty printed field does not tell
				// which happened.
				return read() ?? "";
			}
			catch(Exception)
			{
				return "";
			}
		}
	}
}
