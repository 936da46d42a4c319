/*
 * Gives each test a fresh temporary working directory holding library.txt, a tab-separated list of
 * six tracks. The columns are file, artist, album, genre, title, seconds and track number, and
 * MEDIA_LIBRARY points to the file. Dispose restores the previous directory. Helpers close player
 * windows, turn listings into names, and run checks of now-playing and transport that a subclass
 * calls after Start.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using com.Jallalia.MediaBridge;
using Xunit;

// The players, the working directory and the window table are one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>A small library for the player stand-ins, a scratch working directory and a host form.</summary>
	public abstract class Library : IDisposable
	{
		public const string Gold1 = @"C:\Music\Abba\Gold\01.mp3", Gold2 = @"C:\Music\Abba\Gold\02.mp3",
			AbbaHits = @"C:\Music\Abba\Hits\01.mp3", QueenHits = @"C:\Music\Queen\Hits\01.mp3", QueenLive = @"C:\Music\Queen\Live\01.mp3", Untitled = @"C:\Music\Untitled.mp3";
		protected readonly Form form = new Form();
		/// <summary>
		/// The directory is captured when the field initializes, before the constructor switches to
		/// the temporary one, so Dispose can return to it.
		/// </summary>
		private readonly string home = Environment.CurrentDirectory;

		protected Library()
		{
			// A new GUID makes each test's directory distinct, so cache files from one test never
			// reach the next.
			string dir = Path.Combine(Path.GetTempPath(), "mediabridge-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			Environment.CurrentDirectory = dir;
			File.WriteAllLines("library.txt", new[] {
				Gold1 + "\tAbba\tGold\tPop\tDancing Queen\t231\t1",
				Gold2 + "\tAbba\tGold\tPop\tWaterloo\t164\t2",
				AbbaHits + "\tAbba\tHits\tPop\tMamma Mia\t212\t1",
				QueenHits + "\tQueen\tHits\tPop\tBohemian Rhapsody\t354\t1",
				QueenLive + "\tQueen\tLive\tROCK n ROLL\tWe Will Rock You\t122\t1",
				Untitled + "\t\t\t\tUntitled\t100\t1" });
			Environment.SetEnvironmentVariable("MEDIA_LIBRARY", Path.GetFullPath("library.txt"));
		}

		public virtual void Dispose()
		{
			Environment.CurrentDirectory = home;
			form.Dispose();
		}

		/// <summary>Closes every open window of that class, as a user would before starting the host.</summary>
		protected static void CloseAll(string windowClass)
		{
			// PostMessage only queues WM_CLOSE, so the loop looks the class up again after each
			// post. It returns only once FindWindow finds no such window.
			for(IntPtr h = FindWindow(windowClass, null); h != IntPtr.Zero; h = FindWindow(windowClass, null))
				PostMessage(h, com.Jallalia.NativeWindows.WM_CLOSE, UIntPtr.Zero, IntPtr.Zero);
		}

		protected static string[] Names(MBItem[] items)
		{
			return Array.ConvertAll(items, i => i.Name);
		}

		/// <summary>What is playing now, after the album Gold was played afresh.</summary>
		protected static void CheckNowPlaying(MBZone zone)
		{
			// Precondition: the zone must have no current item yet.
			Assert.Null(zone.CurrentItem);
			zone.PlayLibrary(@"Media Library\Albums\Gold", -1, PlayMode.New);
			MBItem current = zone.CurrentItem;
			Assert.Equal("Dancing Queen", current.Name);
			// With nothing changed, a second read of CurrentItem must return the same object.
			Assert.Same(current, zone.CurrentItem);
			zone.PlaylistPosition = 1;
			Assert.Equal("Waterloo", zone.CurrentItem.Name);
			Assert.Equal(1, zone.PlaylistPosition);
			Assert.Equal(Gold1, zone.GetCurrentPlaylistItem(0).Filename);
			Assert.Equal(2, zone.CurrentPlaylistLength);
		}

		/// <summary>The zone's transport over the album Gold.</summary>
		protected static void CheckTransport(MBZone zone)
		{
			MBPlayback playback = zone.Playback;
			zone.PlayLibrary(@"Media Library\Albums\Gold", -1, PlayMode.New);
			Assert.True(playback.PlayState);
			playback.Pause();
			Assert.False(playback.PlayState);
			playback.PlayState = true;
			Assert.True(playback.PlayState);
			playback.NextTrack();
			Assert.Equal("Waterloo", zone.CurrentItem.Name);
			playback.PreviousTrack();
			Assert.Equal("Dancing Queen", zone.CurrentItem.Name);
			playback.TrackPosition = 120;
			// The read-back may be up to one second short of the value set.
			Assert.InRange(playback.TrackPosition, 119, 120);
			playback.ContinuousState = true;
			Assert.True(playback.ContinuousState);
			playback.Stop();
			Assert.False(playback.PlayState);
			playback.Play();
			Assert.True(playback.PlayState);
			playback.PlayState = false;
			Assert.False(playback.PlayState);
			// Setting false again on a stopped player must leave it stopped.
			playback.PlayState = false;
			Assert.False(playback.PlayState);
		}

		/// <summary>Names in order, for listings whose order the SQL leaves open among equal names.</summary>
		protected static string[] SortedNames(MBItem[] items)
		{
			string[] names = Names(items);
			// Ordinal order puts "(" before letters, so "(Unknown)" sorts first, as in the
			// expected arrays.
			Array.Sort(names, StringComparer.Ordinal);
			return names;
		}

		/// <summary>
		/// A null window name matches any title, so only the class name decides.
		/// </summary>
		[DllImport("user32.dll")] protected static extern IntPtr FindWindow(string className, string windowName);
		[DllImport("user32.dll")] protected static extern bool PostMessage(IntPtr hWnd, uint msg, UIntPtr w, IntPtr l);
		[DllImport("user32.dll")] protected static extern bool IsIconic(IntPtr hWnd);
		[DllImport("user32.dll")] protected static extern bool IsWindow(IntPtr hWnd);
	}
}
