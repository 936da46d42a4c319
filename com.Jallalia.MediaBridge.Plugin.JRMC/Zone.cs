/*
 * One object serves as the zone, its playback controls and its mixer, backed by the player's
 * playlist, playback and mixer interfaces. With discrete zones these come from the zone object.
 * Otherwise they are the player's global ones, which is why PluginInstance sets the active zone
 * first. The mixer starts as the global one and is swapped for a zone mixer only when the version
 * allows it and TRY_MIXER is true.
 */
using System;
using System.Diagnostics;
using MediaJukebox;

namespace com.Jallalia.MediaBridge.Plugin.JRMC
{
	/// <summary>
	/// JRMC Zone
	/// </summary>
	public class Zone : MBZone,MBPlayback,MBMixer
	{
		PluginInstance  parent;
		IMJZoneAutomation mjzone;

		IMJPlaybackAutomation mjpb;
		IMJCurPlaylistAutomation mjpl;
		IMJMixerAutomation mixer;

		/// <summary>
		/// Static, so switching it off affects every Zone created afterwards.
		/// </summary>
		public static bool TRY_MIXER=true;

		private string name;
		private MediaItemFile cur_item=null;

		/// <summary>
		/// Create new zone
		/// </summary>
		public Zone(PluginInstance parent,string name,IMJZoneAutomation mjzone)
		{
			this.parent=parent;
			this.name=name;

			mixer = parent.JRMC.GetMJMixer(); // On older versions, this is global

			if(parent.SupportsDiscreteZones)
			{
				this.mjzone=mjzone;
				mjpl=mjzone.GetCurPlaylist();
				mjpb=mjzone.GetPlayback();
			}
			else
			{
				this.mjzone=null;
				mjpl=parent.JRMC.GetCurPlaylist();
				mjpb=parent.JRMC.GetPlayback();
			}

			// A failure is only traced, and the zone keeps the global mixer.
			if(parent.SupportsDiscreteZoneMixers)
			{
				try
				{
					GetMultizoneMixer();
				}
				catch(Exception e)
				{
					Trace.WriteLine("Unable to get multizone mixer ("+e.Message+")");
				}
			}
		}

		public void GetMultizoneMixer()
		{
			if(parent.MCVersionMajor==11 && parent.MCVersionBuild>=244 && TRY_MIXER)
			{
				mixer = mjzone.GetMixer();
			}
		}

		#region MBZone Members

		public bool PlayFile(string path,PlayMode mode,int param)
		{
			// New stops playback, clears the list and inserts at 0, and End appends. Next inserts
			// param entries past the current one, so position 3 with param 1 gives 5. Any other
			// mode inserts at 0.
			int pos=0;
			switch(mode)
			{
				case PlayMode.New:
					mjpb.Stop();
					mjpl.RemoveAllFiles();
					pos=0;
					break;
				case PlayMode.End:
					pos=mjpl.GetNumberFiles();
					break;
				case PlayMode.Next:
					pos=mjpl.Position+param+1;
					break;
			}
			
			mjpl.AddFile(path,pos);

			// Only New starts playback, from the first entry; the other modes leave playback
			// running as it was.
			if(mode==PlayMode.New)
			{
				mjpl.Position=0;
				mjpb.Play();
			}

			return true;
		}

		public MBPlayback Playback
		{
			get 
			{
				return this;
			}
		}

		public bool PlayLibrary(string path,int which, PlayMode mode)
		{
			// Here which is an index into the current list: New jumps there and plays, and any
			// other mode removes that entry.
			if(path.Equals("Playing Now"))
			{
				// Play from playlist
				if(mode==PlayMode.New)
				{
					mjpl.Position=which;
					mjpb.Play();
				}
				else
					mjpl.RemoveFile(which);
			}
			else if(path.StartsWith("Media Library") || path.StartsWith("Playlists"))
			{
				// Play from library
				MJViewItemAutomation item=parent.JRMC.GetViewItem(path);
				MJFilesAutomation files=item.GetFiles();
				int nf=files.GetNumberFiles();

				if(mode==PlayMode.New)
				{
					mjpb.Stop();
					mjpl.RemoveAllFiles();

					parent.JRMC.GetZones().GetActiveZone();

					// If the passed zone ID is this zone then the zones don't matter so just use the quick way
					if(which==-1 && (parent.CurrentZoneNumber==parent.JRMC.GetZones().GetActiveZone()) && !parent.AlwaysUseFullPlay)
					{
						files.Play(0);
						return true;
					}
				}

				// Unlike PlayFile, Next takes no offset here and inserts right after the current
				// entry.
				int pos=0;
				switch(mode)
				{
					case PlayMode.End:
						pos=mjpl.GetNumberFiles();
						break;
					case PlayMode.New:
						pos=0;
						break;
					case PlayMode.Next:
						pos=mjpl.Position+1;
						break;
				}

				// Any which other than -1 adds only that file; otherwise all nf files are added in
				// order.
				if(which!=-1)
				{
					mjpl.AddFile(files.GetFile(which).Filename,pos++);
				}
				else
				{
					for(int i=0;i<nf;i++)
						mjpl.AddFile(files.GetFile(i).Filename,pos++);
				}

				if(mode==PlayMode.New)
				{
					mjpl.Position=0;
					mjpb.Play();
				}
				return true;
			}

			return false;
		}

		public MBItem GetCurrentPlaylistItem(int number)
		{
			return new MediaItemFile(mjpl.GetFile(number));
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		public int PlaylistPosition
		{
			get
			{
				return mjpl.Position;
			}
			set
			{
				mjpl.Position=value;
			}
		}

		public int CurrentPlaylistLength
		{
			get
			{
				return mjpl.GetNumberFiles();
			}
		}

		public MBItem[] CurrentPlaylist
		{
			get
			{
				int size=mjpl.GetNumberFiles();
				MBItem[] items=new MediaItemFile[size];

				for(int i=0;i<size;i++)
				{
					items[i]=new MediaItemFile(mjpl.GetFile(i));
				}

				return items;
			}
		}

		public MBMixer Mixer
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Reuses one wrapper while the file at the playlist position keeps the same key, so
		/// repeated polls return the same object. The wrapper is dropped when no file is at that
		/// position.
		/// </summary>
		public MBItem CurrentItem
		{
			get
			{
				IMJFileAutomation nfile=mjpl.GetFile(mjpl.Position);
				if(nfile==null)
				{
					cur_item=null;
					return null;
				}

				if(cur_item==null)
				{
					cur_item=new MediaItemFile(nfile);
					return cur_item;
				}

				// Check if items are the same and create a new object if they are not
				if(!Convert.ToString(nfile.GetKey()).Equals(cur_item.UniqueKey))
				{
					cur_item=new MediaItemFile(nfile);
				}

				return cur_item;
			}
		}

		#endregion

		#region MBPlayback Members

		public long TrackPosition
		{
			get
			{
				return mjpb.Position;
			}
			set
			{
				mjpb.Position=(int) value;
			}
		}

		public void Pause()
		{
			mjpb.Pause();
		}

		public bool PlayState
		{
			get
			{
				MJPlaybackStates state=mjpb.State;
				switch(state)
				{
					case MJPlaybackStates.PLAYSTATE_PLAYING:
						return true;
					default:
						return false;
				}
			}
			// Setting true while paused goes through Pause instead of Play. Setting false calls
			// Pause unless playback is already paused.
			set
			{
				if(value)
				{
					if(mjpb.State==MJPlaybackStates.PLAYSTATE_PAUSED)
						mjpb.Pause();
					else
						mjpb.Play();
				}
				else if(mjpb.State!=MJPlaybackStates.PLAYSTATE_PAUSED)
					mjpb.Pause();
			}
		}

		public void PreviousTrack()
		{
			mjpb.Previous();
		}

		public void Play()
		{
			mjpb.Play();
		}

		public void NextTrack()
		{
			mjpb.Next();
		}

		public bool ContinuousState
		{
			get
			{
				return mjpl.Continuous;
			}
			set
			{
				mjpl.Continuous=value;
			}
		}

		public void Stop()
		{
			mjpb.Stop();
		}


		#endregion

		#region MBMixer Members

		public bool ShuffleState
		{
			get
			{
				return mjpl.Shuffle;
			}
			set
			{
				mjpl.Shuffle=value;
			}
		}

		public bool EQOn
		{
			get
			{
				return mixer.EQOn;
			}
			set
			{
				mixer.EQOn=value;
			}
		}

		/// <summary>
		/// Fixed at 10; GetEQBand and SetEQBand pass the band index to the mixer as given.
		/// </summary>
		public int EQBandCount
		{
			get
			{
				return 10;
			}
		}

		public int GetEQBand(int band)
		{
			return mixer.GetEQBand(band);
		}

		public void SetEQBand(int band, int val)
		{
			mixer.SetEQBand(band,val);
		}

		public int Volume
		{
			get
			{
				return mixer.Volume;
			}
			set
			{
				mixer.Volume=value;
			}
		}

		public bool Mute
		{
			get
			{
				return mixer.Mute;
			}
			set
			{
				mixer.Mute=value;
			}
		}

		public int Balance
		{
			get
			{
				return mixer.Balance;
			}
			set
			{
				mixer.Balance=value;
			}
		}

		#endregion
	}
}
