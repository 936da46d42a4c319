/*
 * Runs the shared caching tests against the player with auto playlists, and adds tests of how its
 * cache names genres and albums and lays out playlists. It also checks paging, search, queuing in
 * each play mode, mixer values, ratings and raw attributes. Two tests reach inside the bridge by
 * reflection: one reads the non-public player field to make the auto playlist current, the other
 * reads each item's media object to clear an attribute that the cache has already read.
 */
using System;
using System.Reflection;
using com.Jallalia.MediaBridge;
using com.Jallalia.MediaBridge.Plugin.WMP;
using Xunit;

namespace Tests
{
	public class WMPTests : CachingBridgeTests
	{
		public WMPTests() : base(new Plugin(), "WMPlayerApp")
		{
		}

		[Fact]
		public void CachesTheAudioMedia()
		{
			Start();
			// An empty genre shows as "(Unknown)", and "ROCK n ROLL" comes back as "Rock N Roll".
			Assert.Equal(new[] {"(Unknown)", "Pop", "Rock N Roll"}, Names(instance.GetLibrary(@"Media Library\Genres")));
			// The two albums named Hits get an artist suffix to keep them apart, and the empty
			// album becomes "(Unknown)". SortedNames is used because the order of this listing is
			// not fixed.
			Assert.Equal(new[] {"(Unknown)", "Gold", "Hits --[Abba]", "Hits --[Queen]", "Live"}, SortedNames(instance.GetLibrary(@"Media Library\Albums")));
		}

		[Fact]
		public void BrowsesTheCacheAndThePlaylists()
		{
			Start();
			Assert.Equal(new[] {"Dancing Queen", "Waterloo"}, Names(instance.GetLibrary(Gold)));
			Assert.Equal(new[] {"Untitled"}, Names(instance.GetLibrary(@"Media Library\Albums\(Unknown)")));
			Assert.Equal(new[] {"Gold", "Hits"}, Names(instance.GetLibrary(@"Media Library\Artists\Abba")));
			Assert.Equal(new[] {"Mamma Mia"}, Names(instance.GetLibrary(@"Media Library\Artists\Abba\Hits")));
			Assert.Equal(new[] {"Bohemian Rhapsody"}, Names(instance.GetLibrary(@"Media Library\Genres\Pop\Hits --[Queen]")));
			Assert.Equal(new[] {"Dancing Queen", "Waterloo"}, Names(instance.GetLibrary(@"Media Library\Genres\Pop\Gold")));
			// The Playlists root has two fixed folders. My Playlists starts empty, and Auto
			// Playlists holds All Music with all six tracks.
			Assert.Equal(new[] {"My Playlists", "Auto Playlists"}, Names(instance.GetLibrary("Playlists")));
			Assert.Empty(instance.GetLibrary(@"Playlists\My Playlists"));
			Assert.Equal(new[] {"All Music"}, Names(instance.GetLibrary(@"Playlists\Auto Playlists")));
			Assert.Equal(6, instance.GetLibrary(@"Playlists\Auto Playlists\All Music").Length);
			Assert.Equal("Queen", instance.GetLibraryItem(@"Media Library\Albums\Hits --[Queen]").Artist);
			MBItem[] items = null;
			int start = 1, gac = 2, count = 0;
			instance.FillGAC(ref items, @"Playlists\Auto Playlists\All Music", ref start, ref gac, ref count);
			// Indexes 1 and 2 fit inside the six tracks, so start and gac come back unchanged.
			Assert.Equal(new[] {1, 2, 6}, new[] {start, gac, count});
			Assert.Equal(new[] {"Waterloo", "Mamma Mia"}, Names(items));
		}

		[Fact]
		public void SearchesTheCache()
		{
			Start();
			Assert.Equal(new[] {"Dancing Queen", "Waterloo", "Mamma Mia"}, Names(instance.SearchLibrary("abba")));
			Assert.Equal(new[] {"We Will Rock You"}, Names(instance.SearchLibrary("rock n")));
		}

		[Fact]
		public void PlaysAlbumsArtistsGenresPlaylistsAndFiles()
		{
			Start();
			Assert.True(zone.PlayLibrary(Gold, -1, PlayMode.Replace));
			Assert.True(zone.Playback.PlayState);
			Assert.True(zone.PlayLibrary(@"Media Library\Artists\Queen", -1, PlayMode.Append));
			// QueueNext inserts Untitled after the playing Dancing Queen.
			Assert.True(zone.PlayLibrary(@"Media Library\Genres\(Unknown)", 0, PlayMode.QueueNext));
			// QueueNow puts Mamma Mia ahead of the current entry, at index 0, so the list reads
			// Mamma Mia, Dancing Queen, Untitled, Waterloo, Bohemian Rhapsody, We Will Rock You.
			Assert.True(zone.PlayLibrary(@"Media Library\Genres\Pop\Hits --[Abba]", -1, PlayMode.QueueNow));
			// Index 1 of All Music is Waterloo, which appends as a second Waterloo.
			Assert.True(zone.PlayLibrary(@"Playlists\Auto Playlists\All Music", 1, PlayMode.Append));
			Assert.True(zone.PlayFile(Gold1, PlayMode.Append, 0));
			// A file that is not in the library adds nothing and returns false.
			Assert.False(zone.PlayFile(@"C:\Music\None.mp3", PlayMode.Append, 0));
			Assert.Equal(new[] {"Mamma Mia", "Dancing Queen", "Untitled", "Waterloo", "Bohemian Rhapsody", "We Will Rock You", "Waterloo", "Dancing Queen"}, Names(zone.CurrentPlaylist));
			zone.PlayLibrary("Playing Now", 4, PlayMode.Play);
			Assert.Equal("Bohemian Rhapsody", zone.CurrentItem.Name);
			// Removing entry 0 takes out Mamma Mia, which leaves seven entries with Dancing Queen
			// first.
			zone.PlayLibrary("Playing Now", 0, PlayMode.Remove);
			Assert.Equal(7, zone.CurrentPlaylistLength);
			Assert.Equal("Dancing Queen", zone.GetCurrentPlaylistItem(0).Name);
			// Replace, while the player plays its auto playlist, queues only the new items and leaves
			// that playlist as it was.
			WMPLib.IWMPPlayer4 player = (WMPLib.IWMPPlayer4) typeof(Plugin).GetField("wmp_player", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin);
			player.currentPlaylist = player.playlistCollection.getByName("All Music").Item(0);
			Assert.True(zone.PlayLibrary(Gold, -1, PlayMode.Replace));
			Assert.Equal(new[] {"Dancing Queen", "Waterloo"}, Names(zone.CurrentPlaylist));
			Assert.Equal(6, instance.GetLibrary(@"Playlists\Auto Playlists\All Music").Length);
		}

		[Fact]
		public void MixesThroughThePlayerSettings()
		{
			Start();
			MBMixer mixer = zone.Mixer;
			mixer.Volume = 35;
			mixer.Balance = -20;
			mixer.Mute = true;
			mixer.ShuffleState = true;
			// Volume and balance read back exactly as set, with no rounding.
			Assert.Equal(new[] {35, -20}, new[] {mixer.Volume, mixer.Balance});
			Assert.True(mixer.Mute && mixer.ShuffleState);
		}

		[Fact]
		public void KeepsUserPlaylists()
		{
			Start();
			// The auto playlist already counts as a user playlist before any is created.
			Assert.Equal(new[] {"All Music"}, Array.ConvertAll(instance.GetUserPlaylists(), p => p.Name));
			Assert.Null(instance.GetUserPlaylist("Mine", false));
			MBUserPlaylist mine = instance.GetUserPlaylist("Mine", true);
			mine.Add(instance.GetLibrary(Gold), PlaylistAddPosition.End);
			mine.Remove(new[] {instance.GetLibrary(Gold)[0]});
			mine.Name = "Best";
			Assert.Equal("Best", instance.GetUserPlaylist("Best", false).Name);
			// A created playlist appears under My Playlists by its new name.
			Assert.Equal(new[] {"Best"}, Names(instance.GetLibrary(@"Playlists\My Playlists")));
			Assert.Equal(new[] {"Waterloo"}, Names(instance.GetLibrary(@"Playlists\My Playlists\Best")));
			Assert.True(zone.PlayLibrary(@"Playlists\My Playlists\Best", -1, PlayMode.Replace));
			Assert.Equal(new[] {"Waterloo"}, Names(zone.CurrentPlaylist));
		}

		[Fact]
		public void MapsRatingsAndFields()
		{
			Start();
			MBItem item = instance.GetLibrary(Gold)[1];
			foreach(int rating in new[] {0, 1, 2, 3, 4, 5})
			{
				item.Rating = rating;
				Assert.Equal(rating, instance.GetLibrary(Gold)[1].Rating);
			}
			// After the loop the rating is 5, which the raw UserRating attribute stores as 99.
			Assert.Equal("99", item["UserRating"]);
			item.Rating = 2;
			// A rating of 2 is stored as 25.
			Assert.Equal("25", item["UserRating"]);
			// The indexer passes raw attribute names such as File Type and WM/AlbumTitle through.
			// WM/AlbumTitle matches Album.
			Assert.Equal(new[] {"Gold", "Abba", "Waterloo", "Pop", "2", "mp3", "audio", "", "Gold"},
				new[] {item["Album"], item["Artist"], item["Track"], item["Genre"], item["Track #"], item["File Type"], item["Media Type"], item["Year"], item["WM/AlbumTitle"]});
		}

		[Fact]
		public void FallsBackToTheAuthorWhereNoAlbumArtistIsSet()
		{
			Start();
			foreach(MBItem item in instance.GetLibrary(@"Playlists\Auto Playlists\All Music"))
			{
				// The WMPItem property is read by reflection to change the underlying media behind
				// the bridge.
				WMPLib.IWMPMedia media = (WMPLib.IWMPMedia) item.GetType().GetProperty("WMPItem").GetValue(item);
				if(item.Artist == "Queen")
					media.setItemInfo("WM/AlbumArtist", "");
				// For every track, including Queen's with a cleared album artist, Artist must
				// equal the Author attribute.
				Assert.Equal(item["Author"], item.Artist);
			}
			// No refresh runs after the change, yet both Queen tracks still list under Queen. The
			// trailing backslash lists the artist's tracks rather than albums.
			Assert.Equal(new[] {"Bohemian Rhapsody", "We Will Rock You"}, Names(instance.GetLibrary(@"Media Library\Artists\Queen\")));
			Assert.Equal(new[] {"We Will Rock You"}, Names(instance.GetLibrary(@"Media Library\Artists\Queen\Live")));
		}
	}
}
