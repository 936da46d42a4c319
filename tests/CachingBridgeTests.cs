/*
 * Shared tests for bridges that browse a cache. Each subclass passes its plugin and the player's
 * window class. Start brings the bridge up in the order a host uses. Dispose closes the instance
 * and uninitializes the plugin before the base class restores the working directory.
 */
using System;
using com.Jallalia.MediaBridge;
using com.Jallalia.MediaBridge.Plugin;
using Xunit;

namespace Tests
{
	/// <summary>A caching bridge started as a host starts it: Initialize, RefreshCache, CreateInstance.</summary>
	public abstract class CachingBridgeTests : Library
	{
		protected const string Gold = @"Media Library\Albums\Gold";
		protected readonly CachingPlugin plugin;
		private readonly string window;
		protected MBInstance instance;
		protected MBZone zone;

		protected CachingBridgeTests(CachingPlugin plugin, string window)
		{
			this.plugin = plugin;
			this.window = window;
		}

		protected void Start()
		{
			// Leftover player windows are closed first, so the window found later is the one
			// Initialize opened.
			CloseAll(window);
			Assert.True(plugin.Initialize(form));
			plugin.RefreshCache();
			instance = plugin.CreateInstance();
			zone = instance.CurrentZone;
		}

		public override void Dispose()
		{
			if(instance != null)
				instance.Close();
			plugin.Uninitialize();
			base.Dispose();
		}

		[Fact]
		public void InitializeMinimizesThePlayerAndUninitializeClosesIt()
		{
			CloseAll(window);
			Assert.True(plugin.Initialize(form));
			IntPtr handle = FindWindow(window, null);
			Assert.True(IsIconic(handle));
			// The handle is read before Uninitialize, so IsWindow can then show that this same
			// window is gone.
			plugin.Uninitialize();
			Assert.False(IsWindow(handle));
		}

		[Fact]
		public void ShowsWhatIsPlayingNow()
		{
			Start();
			CheckNowPlaying(zone);
			// Gold has two entries, so index 2 lies past the end and yields null.
			Assert.Null(zone.GetCurrentPlaylistItem(2));
		}

		[Fact]
		public void DrivesTransport()
		{
			Start();
			CheckTransport(zone);
		}
	}
}
