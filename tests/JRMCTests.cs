/*
 * Tests the bridge for a player that it queries without a cache; the first test asserts that
 * UseCache is false. The tests cover library views, paging, search, play modes, zones, the mixer,
 * user playlists and ratings, all over the six tracks that Library writes. Start sets the version
 * variable before Initialize, so a test that passes a build number runs against that build. Start
 * then creates an instance and keeps its current zone.
 */
using System;
using com.Jallalia.MediaBridge;
using com.Jallalia.MediaBridge.Plugin.JRMC;
using Xunit;

namespace Tests
{
	public class JRMCTests : Library
	{
		private const string Gold = @"Media Library\Albums\Gold";
		private readonly Plugin plugin = new Plugin();
		private MBInstance instance;
		private MBZone zone;

		private void Start(string version = "11.0.244")
		{
			// This must be set before Initialize. The Theory tests depend on it to get different
			// zone and mixer results from the same calls.
			Environment.SetEnvironmentVariable("JRMC_VERSION", version);
			CloseAll("MJFrame");
			Assert.True(plugin.Initialize(form));
			instance = plugin.CreateInstance();
			zone = instance.CurrentZone;
		}

		[Fact]
		public void InitializeStartsThePlayerAndMinimizesItsWindow()
		{
			Start();
			IntPtr window = FindWindow("MJFrame", null);
			Assert.NotEqual(IntPtr.Zero, window);
			Assert.True(IsIconic(window));
			Assert.False(plugin.UseCache);
		}

		[Fact]
		public void BrowsesTheLibraryViewsDownToFiles()
		{
			Start();
			Assert.Equal(new[] {"Albums", "Artists", "Genres"}, Names(instance.GetLibrary("Media Library")));
			Assert.Equal(new[] {"Gold", "Hits"}, Names(instance.GetLibrary(@"Media Library\Artists\Abba")));
			MBItem[] files = instance.GetLibrary(Gold);
			Assert.Equal(new[] {"Dancing Queen", "Waterloo"}, Names(files));
			Assert.True(files[0].IsFile);
			Assert.Empty(instance.GetLibrary("Playlists"));
			MBItem folder = instance.GetLibraryItem(@"Media Library\Genres\Pop\Hits");
			// Here Genres\Pop\Hits is one folder, even though Abba and Queen each have a Pop album
			// named Hits, and it reports Abba as its artist. The caching bridges split such albums
			// into "Hits --[Abba]" and "Hits --[Queen]".
			Assert.Equal(new[] {"Hits", "Abba", "Hits"}, new[] {folder.Name, folder.Artist, folder.Album});
			Assert.False(folder.IsFile);
		}

		[Fact]
		public void FillGACClampsTheWindowToTheListing()
		{
			Start();
			MBItem[] items = null;
			// The Albums view has four entries, with Hits at index 2 and Live at index 3. A window
			// of two starting at 3 would run past the end, so FillGAC moves start back to 2 and
			// keeps gac at 2.
			int start = 3, gac = 2, count = 0;
			instance.FillGAC(ref items, @"Media Library\Albums", ref start, ref gac, ref count);
			Assert.Equal(4, count);
			Assert.Equal(2, start);
			Assert.Equal(new[] {"Hits", "Live"}, Names(items));
			start = 0; gac = 5;
			instance.FillGAC(ref items, Gold, ref start, ref gac, ref count);
			// Gold has only two files, so a request for five from index 0 shrinks gac to 2 and
			// leaves start at 0.
			Assert.Equal(new[] {0, 2, 2}, new[] {start, gac, count});
			Assert.Equal(new[] {"Dancing Queen", "Waterloo"}, Names(items));
		}

		[Fact]
		public void SearchesArtistAlbumTitleAndGenre()
		{
			Start();
			Assert.Equal(new[] {"Dancing Queen", "Waterloo", "Mamma Mia"}, Names(instance.SearchLibrary("abba")));
			// No title contains "rock n"; the match comes from the genre "ROCK n ROLL", compared
			// without regard to case.
			Assert.Equal(new[] {"We Will Rock You"}, Names(instance.SearchLibrary("rock n")));
		}

		[Fact]
		public void PlaysViewsFilesAndNowPlayingEntries()
		{
			Start();
			Assert.True(zone.PlayLibrary(Gold, -1, PlayMode.New));
			Assert.True(zone.Playback.PlayState);
			// End appends Queen's Hits track, giving Dancing Queen, Waterloo, Bohemian Rhapsody.
			Assert.True(zone.PlayLibrary(@"Media Library\Artists\Queen\Hits", -1, PlayMode.End));
			// Albums\Hits holds both artists' Hits tracks. Index 0 takes Mamma Mia alone, and Next
			// puts it after the playing Dancing Queen: Dancing Queen, Mamma Mia, Waterloo,
			// Bohemian Rhapsody.
			Assert.True(zone.PlayLibrary(@"Media Library\Albums\Hits", 0, PlayMode.Next));
			Assert.True(zone.PlayFile(Untitled, PlayMode.Next, 1));
			Assert.Equal(new[] {"Dancing Queen", "Mamma Mia", "Untitled", "Waterloo", "Bohemian Rhapsody"}, Names(zone.CurrentPlaylist));
			// A Playing Now path with New plays that entry of the current list; entry 2 is
			// Untitled.
			zone.PlayLibrary("Playing Now", 2, PlayMode.New);
			Assert.Equal("Untitled", zone.CurrentItem.Name);
			// End on a Playing Now entry takes that entry out, so the list drops from five entries
			// to four.
			zone.PlayLibrary("Playing Now", 0, PlayMode.End);
			Assert.Equal(4, zone.CurrentPlaylistLength);
			Assert.True(zone.PlayFile(QueenHits, PlayMode.New, 0));
			Assert.Equal(new[] {"Bohemian Rhapsody"}, Names(zone.CurrentPlaylist));
			// A path outside the known roots plays nothing and returns false.
			Assert.False(zone.PlayLibrary(@"Elsewhere\Gold", -1, PlayMode.New));
		}

		[Fact]
		public void PlaysInTheZoneThatGetZoneChose()
		{
			Start();
			MBZone second = instance.GetZone(1);
			Assert.True(second.PlayLibrary(Gold, -1, PlayMode.New));
			Assert.Equal(2, second.CurrentPlaylistLength);
			Assert.True(second.Playback.PlayState);
			Assert.Equal(0, instance.GetZone(0).CurrentPlaylistLength);
			// Calling GetZone(1) again makes zone 1 current. With two zones, NextZone then wraps
			// back to zone 0, named "Player".
			instance.GetZone(1);
			instance.NextZone();
			Assert.Equal("Player", instance.CurrentZone.Name);
		}

		[Fact]
		public void ShowsWhatIsPlayingNow()
		{
			Start();
			CheckNowPlaying(zone);
			// Position 5 is past Gold's two entries, so there is no current item.
			zone.PlaylistPosition = 5;
			Assert.Null(zone.CurrentItem);
		}

		[Fact]
		public void DrivesTransport()
		{
			Start();
			CheckTransport(zone);
		}

		[Theory]
		[InlineData("11.0.244", 0)]
		[InlineData("11.0.200", 40)]
		public void MixesPerZoneFromBuild244(string version, int otherZoneVolume)
		{
			Start(version);
			MBMixer mixer = zone.Mixer;
			mixer.Volume = 40;
			mixer.Mute = true;
			mixer.Balance = -20;
			mixer.ShuffleState = true;
			mixer.EQOn = true;
			mixer.SetEQBand(9, 3);
			Assert.Equal(new[] {40, -20, 3, 10}, new[] {mixer.Volume, mixer.Balance, mixer.GetEQBand(9), mixer.EQBandCount});
			Assert.True(mixer.Mute && mixer.ShuffleState && mixer.EQOn);
			// From build 244 each zone keeps its own volume, so zone 1 stays at 0. On build 200
			// zone 1 shows the 40 set through zone 0.
			Assert.Equal(otherZoneVolume, instance.GetZone(1).Mixer.Volume);
		}

		[Theory]
		[InlineData("11.0.244")]
		[InlineData("10.0.100")]
		public void SwitchesZones(string version)
		{
			Start(version);
			Assert.Equal(2, instance.ZoneCount);
			// From the first zone, PreviousZone wraps to the last one.
			instance.PreviousZone();
			Assert.Equal("Zone 2", instance.CurrentZone.Name);
			instance.NextZone();
			Assert.Equal("Player", instance.CurrentZone.Name);
			Assert.False(instance.SetZone("Kitchen"));
			Assert.True(instance.SetZone("Zone 2"));
			instance.CurrentZone.PlayLibrary(Gold, -1, PlayMode.New);
			Assert.Equal(2, instance.CurrentZone.CurrentPlaylistLength);
			instance.CurrentZone = instance.GetZone(0);
			Assert.Equal("Player", instance.CurrentZone.Name);
			Assert.Equal(0, instance.CurrentZone.CurrentPlaylistLength);
		}

		[Fact]
		public void KeepsUserPlaylists()
		{
			Start();
			Assert.Null(instance.GetUserPlaylist("Mine", false));
			MBUserPlaylist mine = instance.GetUserPlaylist("Mine", true);
			mine.Add(instance.GetLibrary(Gold), PlaylistAddPosition.End);
			mine.Add(instance.GetLibrary(@"Media Library\Albums\Hits"), PlaylistAddPosition.Next);
			// The Next add puts the Hits tracks after the first entry: Dancing Queen, Mamma Mia,
			// Bohemian Rhapsody, Waterloo. Removing Dancing Queen leaves the three entries checked
			// below.
			mine.Remove(new[] {instance.GetLibrary(Gold)[0]});
			Assert.Equal(new[] {"Mamma Mia", "Bohemian Rhapsody", "Waterloo"}, Names(instance.GetLibrary(@"Playlists\Mine")));
			MBUserPlaylist sub = instance.GetUserPlaylist(@"Folder\Sub", true);
			Assert.Equal(@"Folder\Sub", sub.Name);
			Assert.NotNull(instance.GetUserPlaylist(@"Folder\Sub", false));
			Assert.Null(instance.GetUserPlaylist(@"Other\Sub", false));
			// A leading backslash still finds the top-level playlist.
			Assert.NotNull(instance.GetUserPlaylist(@"\Mine", false));
			mine.Name = "Best";
			// The nested playlist lists under Playlists by its last segment, beside the renamed
			// one.
			Assert.Equal(new[] {"Best", "Sub"}, Names(instance.GetLibrary("Playlists")));
			Assert.Equal(2, instance.GetUserPlaylists().Length);
			Assert.True(zone.PlayLibrary(@"Playlists\Best", -1, PlayMode.New));
			Assert.Equal(3, zone.CurrentPlaylistLength);
		}

		[Fact]
		public void KeepsRatingsAndReadsFields()
		{
			Start();
			MBItem item = instance.GetLibrary(Gold)[1];
			item.Rating = 4;
			Assert.Equal(4, instance.GetLibrary(Gold)[1].Rating);
			// The library file holds no dates, so Year, Month and Day read as empty strings. Track
			// # comes from the last column.
			Assert.Equal(new[] {"Gold", "Abba", "Waterloo", "Pop", "2", "", "", ""},
				new[] {item["Album"], item["Artist"], item["Track"], item["Genre"], item["Track #"], item["Year"], item["Month"], item["Day"]});
			Assert.Equal(Gold2, item.Filename);
			// The duration is the 164 seconds from Waterloo's line in library.txt.
			Assert.Equal(164, item.Duration);
		}
	}
}
