/*
 * Runs the shared caching tests against a player whose cache is the SQLite file cache.mdb in the
 * working directory. It adds tests of rebuilding that cache, browsing, raw queries, play modes,
 * the scaled volume and balance, and rating the current item. One test holds a reader open on its
 * own connection to make a refresh fail. It then counts the process's descriptors for the file, so
 * it needs a /proc file system.
 */
using System;
using System.IO;
using System.Linq;
using com.Jallalia.MediaBridge;
using com.Jallalia.MediaBridge.Plugin.WinAmp;
using Mono.Data.Sqlite;
using Mono.Unix;
using Xunit;

namespace Tests
{
	public class WinAmpTests : CachingBridgeTests
	{
		public WinAmpTests() : base(new Plugin(), "Winamp v1.x")
		{
		}

		[Fact]
		public void CachesTheLibraryAfreshOnEachRefresh()
		{
			Start();
			Assert.Equal(new[] {"(Unknown)", "Pop", "Rock N Roll"}, Names(instance.GetLibrary(@"Media Library\Genres")));
			// The track without an artist is grouped under "(Unknown)".
			Assert.Equal(new[] {"(Unknown)", "Abba", "Queen"}, Names(instance.GetLibrary(@"Media Library\Artists")));
			plugin.RefreshCache();
			// A second refresh rebuilds the cache with the same five albums.
			Assert.Equal(new[] {"(Unknown)", "Gold", "Hits --[Abba]", "Hits --[Queen]", "Live"}, SortedNames(instance.GetLibrary(@"Media Library\Albums")));
			// A reader on another connection keeps the tables from being dropped: the refresh fails
			// (after the database's 30 s wait) and still closes its connection.
			int open = OpenFiles("cache.mdb");
			using(SqliteConnection other = new SqliteConnection("Data Source=cache.mdb"))
			{
				other.Open();
				using(SqliteCommand read = new SqliteCommand("select name from track", other))
				using(SqliteDataReader reader = read.ExecuteReader())
				{
					reader.Read();
					Assert.ThrowsAny<Exception>(() => plugin.RefreshCache());
				}
			}
			Assert.Equal(open, OpenFiles("cache.mdb"));
		}

		[Fact]
		public void BrowsesTheCacheDownToTracks()
		{
			Start();
			// An empty path lists the two roots.
			Assert.Equal(new[] {"Media Library", "Playlists"}, Names(instance.GetLibrary("")));
			Assert.Equal(new[] {"Albums", "Artists", "Genres"}, Names(instance.GetLibrary("Media Library")));
			Assert.Equal(new[] {"Dancing Queen", "Waterloo"}, Names(instance.GetLibrary(Gold)));
			Assert.Equal(new[] {"Bohemian Rhapsody"}, Names(instance.GetLibrary(@"Media Library\Albums\Hits --[Queen]")));
			Assert.Equal(new[] {"Untitled"}, Names(instance.GetLibrary(@"Media Library\Albums\(Unknown)")));
			Assert.Equal(new[] {"Gold", "Hits"}, Names(instance.GetLibrary(@"Media Library\Artists\Abba")));
			Assert.Equal(new[] {"Mamma Mia"}, Names(instance.GetLibrary(@"Media Library\Artists\Abba\Hits")));
			Assert.Equal(new[] {"Gold", "Hits --[Abba]", "Hits --[Queen]"}, SortedNames(instance.GetLibrary(@"Media Library\Genres\Pop")));
			Assert.Equal(new[] {"Dancing Queen", "Waterloo"}, Names(instance.GetLibrary(@"Media Library\Genres\Pop\Gold")));
			Assert.Equal(new[] {"Bohemian Rhapsody"}, Names(instance.GetLibrary(@"Media Library\Genres\Pop\Hits --[Queen]")));
			Assert.Equal(new[] {"We Will Rock You"}, Names(instance.GetLibrary(@"Media Library\Genres\Rock N Roll\Live")));
			// This player has no playlists in the test library, so Playlists is empty.
			Assert.Empty(instance.GetLibrary("Playlists"));
			MBItem album = instance.GetLibraryItem(@"Media Library\Albums\Hits --[Queen]");
			// A genre-filtered album item still carries its genre, read through the indexer.
			Assert.Equal(new[] {"Hits --[Queen]", "Queen", "Hits", "Pop"}, new[] {album.Name, album.Artist, album.Album, album["Genre"]});
			Assert.Equal("Abba", instance.GetLibraryItem(Gold).Artist);
			MBItem[] items = null;
			int start = 4, gac = 2, count = 0;
			instance.FillGAC(ref items, @"Media Library\Albums", ref start, ref gac, ref count);
			// There are five albums. A window of two from index 4 would end at 6, so start moves
			// back to 3; items are Hits --[Queen] and Live.
			Assert.Equal(new[] {3, 2, 5}, new[] {start, gac, count});
			Assert.Equal("Live", items[1].Name);
		}

		[Fact]
		public void SearchesWithTextOrARawQuery()
		{
			Start();
			// This bridge returns Abba's tracks in a different order from the other players; the
			// expected array follows it.
			Assert.Equal(new[] {"Mamma Mia", "Waterloo", "Dancing Queen"}, Names(instance.SearchLibrary("abba")));
			// A leading "?" sends the rest as a raw query. "has" matches "queen" inside "Dancing
			// Queen", while Bohemian Rhapsody is Pop but its title lacks the word.
			Assert.Equal(new[] {"Dancing Queen"}, Names(instance.SearchLibrary("?genre = \"Pop\" and title has \"queen\"")));
		}

		[Fact]
		public void PlaysAlbumsArtistsGenresAndFiles()
		{
			Start();
			Assert.True(zone.PlayLibrary(Gold, -1, PlayMode.Replace));
			Assert.True(zone.Playback.PlayState);
			Assert.True(zone.PlayLibrary(@"Media Library\Artists\Queen", -1, PlayMode.Append));
			// QueueNow puts Mamma Mia ahead of the playing Dancing Queen. QueueNext then puts
			// Untitled right after Dancing Queen.
			Assert.True(zone.PlayLibrary(@"Media Library\Genres\Pop\Hits --[Abba]", -1, PlayMode.QueueNow));
			Assert.True(zone.PlayLibrary(@"Media Library\Genres\(Unknown)", 0, PlayMode.QueueNext));
			Assert.True(zone.PlayFile(Gold2, PlayMode.Append, 0));
			Assert.Equal(new[] {"Mamma Mia", "Dancing Queen", "Untitled", "Waterloo", "Bohemian Rhapsody", "We Will Rock You", "Waterloo"}, Names(zone.CurrentPlaylist));
			zone.PlayLibrary("Playing Now", 4, PlayMode.Play);
			Assert.Equal("Bohemian Rhapsody", zone.CurrentItem.Name);
			// Removing the playing entry at index 4 makes the next one, We Will Rock You, current,
			// and playback keeps going.
			zone.PlayLibrary("Playing Now", 4, PlayMode.Remove);
			Assert.Equal("We Will Rock You", zone.CurrentItem.Name);
			Assert.True(zone.Playback.PlayState);
			Assert.True(zone.PlayFile(QueenLive, PlayMode.Replace, 0));
			Assert.Equal(new[] {"We Will Rock You"}, Names(zone.CurrentPlaylist));
			// Index 1 of Pop's tracks is Waterloo, so Replace leaves it alone in the list.
			Assert.True(zone.PlayLibrary(@"Media Library\Genres\Pop", 1, PlayMode.Replace));
			Assert.Equal(new[] {"Waterloo"}, Names(zone.CurrentPlaylist));
		}

		[Fact]
		public void ScalesVolumeAndBalanceAndRestoresVolumeOnUnmute()
		{
			Start();
			MBMixer mixer = zone.Mixer;
			mixer.Volume = 50;
			// Volume and balance read back one lower in size than set, so 50 gives 49 and -50
			// gives -49.
			Assert.Equal(49, mixer.Volume);
			mixer.Balance = -50;
			Assert.Equal(-49, mixer.Balance);
			mixer.Mute = true;
			Assert.True(mixer.Mute);
			// Mute reads as volume 0. Unmuting restores the 49 from before.
			Assert.Equal(0, mixer.Volume);
			mixer.Mute = false;
			Assert.Equal(49, mixer.Volume);
			mixer.ShuffleState = true;
			Assert.True(mixer.ShuffleState);
		}

		[Fact]
		public void RatesTheCurrentItem()
		{
			Start();
			instance.GetLibrary(Gold)[1].Rating = 4;
			zone.PlayLibrary(Gold, -1, PlayMode.Replace);
			// Rating the current item, Dancing Queen, leaves entry 1 at the 4 set through the
			// library.
			zone.CurrentItem.Rating = 3;
			Assert.Equal(4, zone.GetCurrentPlaylistItem(1).Rating);
			zone.Playback.NextTrack();
			Assert.Equal(4, zone.CurrentItem.Rating);
			zone.Playback.PreviousTrack();
			// Moving away and back shows that each entry kept its own rating.
			Assert.Equal(3, zone.CurrentItem.Rating);
		}

		/// <summary>How many of this process's open files are the named file.</summary>
		private static int OpenFiles(string name)
		{
			// Each entry in /proc/self/fd is a link to an open file. A link that cannot be read
			// counts as an empty string, and only targets ending in "/" plus the name are counted.
			return Directory.GetFiles("/proc/self/fd").Count(fd => (UnixPath.TryReadLink(fd) ?? "").EndsWith("/" + name));
		}
	}
}
