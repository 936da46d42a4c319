/*
 * Holds one session with the player. It reads the player version once, selects the active zone,
 * and serves zone switching, library browsing, search and playlist lookup. Major version 11 gets
 * per-zone playback objects. Other versions also call SetActiveZone on every switch, because their
 * Zone drives the player's global playlist and playback. Every switch replaces the Zone object, so
 * an earlier CurrentZone reference keeps pointing at the old one.
 */
using System;
using System.Configuration;
using MediaJukebox;

namespace com.Jallalia.MediaBridge.Plugin.JRMC
{
	public class PluginInstance : MBInstance
	{
		int mjver_major;
		int mjver_minor;
		int mjver_build;

		Plugin parent;
		MJAutomation jrmc;
		int cur_zone_number;
		IMJZonesAutomation zones;
		Zone zone;

		enum TriState
		{
			Unknown=0,
			False=1,
			True=2
		};

		/// <summary>
		/// Unknown means not read yet. The first AlwaysUseFullPlay call reads the setting and
		/// caches it for the life of the instance.
		/// </summary>
		TriState alwaysUseFullPlay=TriState.Unknown;

		public bool AlwaysUseFullPlay
		{
			get
			{
				if(alwaysUseFullPlay==TriState.Unknown)
				{
					// Only the exact text "1" turns the option on; a missing key or any other
					// value gives false.
					string aufp=ConfigurationSettings.AppSettings["JRMC-AlwaysUseFullPlay"];
					if(aufp==null)
						aufp="0";

					alwaysUseFullPlay=aufp.Equals("1")?TriState.True:TriState.False;
				}

				return alwaysUseFullPlay==TriState.True;
			}
		}

		public bool SupportsDiscreteZoneMixers
		{
			get
			{
				// Both version checks compare the major version for equality with 11, so other
				// major versions get neither feature.
				return (mjver_major==11 && mjver_build>=244);
			}
		}

		public bool SupportsDiscreteZones
		{
			get
			{
				return mjver_major==11;
			}
		}

		public int MCVersionMajor
		{
			get
			{
				return mjver_major;
			}
		}

		public int MCVersionMinor
		{
			get
			{
				return mjver_minor;
			}
		}

		public int MCVersionBuild
		{
			get
			{
				return mjver_build;
			}
		}

		public int CurrentZoneNumber
		{
			get
			{
				return cur_zone_number;
			}
		}

		public MJAutomation JRMC
		{
			get
			{
				return jrmc;
			}
		}

		public PluginInstance(Plugin parent)
		{
			this.parent=parent;
			jrmc=parent.JRMC;
			mjver_major=jrmc.GetVersion().Major;
			mjver_minor=jrmc.GetVersion().Minor;
			mjver_build=jrmc.GetVersion().Build;
			zones=jrmc.GetZones();
			cur_zone_number=zones.GetActiveZone();

			if(SupportsDiscreteZones)
				zone=new Zone(this,zones.GetZoneName(cur_zone_number),zones.GetZone(cur_zone_number));
			else
				zone=new Zone(this,zones.GetZoneName(cur_zone_number),null);
		}

		public void Close()
		{
		}

		public void NextZone()
		{
			// Wraps around: with 3 zones, moving on from zone 2 returns to zone 0.
			if (++cur_zone_number>=zones.GetNumberZones())
				cur_zone_number=0;

			if(SupportsDiscreteZones)
				zone=new Zone(this,zones.GetZoneName(cur_zone_number),zones.GetZone(cur_zone_number));
			else
			{
				zones.SetActiveZone(cur_zone_number);
				zone=new Zone(this,zones.GetZoneName(cur_zone_number),null);
			}
		}

		public void PreviousZone()
		{
			// With 3 zones, stepping back from zone 0 lands on zone 2.
			if (--cur_zone_number<0)
				cur_zone_number=zones.GetNumberZones()-1;

			if(SupportsDiscreteZones)
				zone=new Zone(this,zones.GetZoneName(cur_zone_number),zones.GetZone(cur_zone_number));
			else
			{
				zones.SetActiveZone(cur_zone_number);
				zone=new Zone(this,zones.GetZoneName(cur_zone_number),null);
			}
		}

		public bool SetZone(string zone)
		{
			// Matching uses case-sensitive Equals and the first match wins. Returning false leaves
			// the current zone unchanged.
			for (int i=0;i<zones.GetNumberZones();i++)
			{
				if (zones.GetZoneName(i).Equals(zone))
				{
					cur_zone_number=i;

					if(SupportsDiscreteZones)
					{
						this.zone=new Zone(this,zones.GetZoneName(i),zones.GetZone(i));
						return true;
					}
					
					zones.SetActiveZone(cur_zone_number);
					this.zone=new Zone(this,zones.GetZoneName(cur_zone_number),null);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Also makes the given zone current, so it updates CurrentZone and CurrentZoneNumber.
		/// </summary>
		MBZone MBInstance.GetZone(int zone)
		{
			if(SupportsDiscreteZones)
			{
				cur_zone_number=zone;
				this.zone=new Zone(this,zones.GetZoneName(zone),zones.GetZone(zone));
				return this.zone;
			}
		
			zones.SetActiveZone(zone);
			cur_zone_number=zone;
			this.zone=new Zone(this,zones.GetZoneName(cur_zone_number),null);
			return this.zone;
		}

		public int ZoneCount
		{
			get
			{
				return zones.GetNumberZones();
			}
		}

		public MBZone CurrentZone
		{
			get
			{
				return zone;
			}
			set
			{
				zone=(Zone) value;
			}
		}

		public MBItem[] SearchLibrary(string query)
		{
			MJFilesAutomation files=parent.JRMC.Search(query);

			int size=files.GetNumberFiles();
			MBItem[] items=new MBItem[size];

			for (int i=0;i<size;i++)
				items[i]=new MediaItemFile(files.GetFile(i));

			return items;
		}

		public MBUserPlaylist[] GetUserPlaylists()
		{
			MJPlaylistsAutomation playlists=jrmc.GetPlaylists();
			int size=playlists.GetNumberPlaylists();
			MBUserPlaylist[] items=new MBUserPlaylist[size];

			for(int i=0;i<size;i++)
				items[i]=new UserPlaylist(this,playlists.GetPlaylist(i));

			return items;
		}

		public MBUserPlaylist GetUserPlaylist(string name, bool create)
		{
			MJPlaylistsAutomation playlists=jrmc.GetPlaylists();
			int number=playlists.GetNumberPlaylists();

			string path=null;
			string playlistName=name;
			// Splits on the last backslash. "Rock\Mix" gives folder "Rock" and name "Mix". Both
			// "\Mix" (divide 0) and "Mix" (divide -1) give a root playlist named "Mix".
			int divide=name.LastIndexOf('\\');
			if(divide>0)
			{
				path=name.Substring(0,divide);
			}
			if(divide>=0)
			{
				playlistName=name.Substring(divide+1);
			}
			for(int i=0;i<number;i++)
			{
				MJPlaylistAutomation playlist=playlists.GetPlaylist(i);	

				// Check if it is the correct path
				string tpath=playlist.Path;
				// An empty player path counts as null, so root playlists match a requested name
				// with no folder part.
				if(tpath.Length==0)
					tpath=null;

				bool found=false;
				if(path==null && tpath==null)
				{
					found=true;
				}
				else if(path!=null && tpath!=null)
				{
					if(path.Equals(tpath))
					{
						found=true;
					}
				}
				if(found)
				{
					string tName=playlist.Name;
					if(playlistName.Equals(tName))
						return new UserPlaylist(this,playlist);
				}
			}

			// Create it if needed
			if(create)
				return new UserPlaylist(this,playlists.CreatePlaylist(path,playlistName));
		
			return null;
		}

		public MBItem GetLibraryItem(string path)
		{
			IMJViewItemAutomation view=jrmc.GetViewItem(path);
			return new MediaItemFolder(view);
		}

		/// <summary>
		/// Fetches one window of up to gac_count items under path. It returns view children when
		/// the view has any, and files otherwise. The adjusted start, gac_count and total count
		/// come back through ref.
		/// </summary>
		public virtual void FillGAC(ref MBItem[] items,string path,ref int start,ref int gac_count,ref int count)
		{
			IMJViewItemAutomation view = jrmc.GetViewItem(path);

			IMJFilesAutomation files=null;
			count =view.GetNumberChildren();
			if (count ==0)
			{
				files=view.GetFiles();
				count=files.GetNumberFiles();
			}

			// Clamps the window to the end. With count 10, start 8 and gac_count 5, start becomes
			// 5 and items 5 to 9 are returned. If gac_count exceeds count, start drops to 0 and
			// gac_count becomes count.
			if (start+gac_count>=count)
				start=count-gac_count;

			if (start<0) start=0;
			if (gac_count>count) gac_count=count;

			if(files!=null)
			{
				// Through array covariance, this MediaItemFile[] (MediaItemFolder[] below) accepts
				// only that item type, even though it is reached through MBItem[].
				items=new MediaItemFile[gac_count];

				for (int i=0;i<gac_count;i++)
				{
					items[i]=new MediaItemFile(files.GetFile(i+start));
				}
			}
			else
			{
				items=new MediaItemFolder[gac_count];

				for (int i=0;i<gac_count;i++)
				{
					items[i]=new MediaItemFolder(view.GetChild(i+start));
				}
			}
		}

		/// <summary>
		/// Returns every child view as a folder. When the view has no children, it returns every
		/// file under it instead, and an empty view gives an empty array.
		/// </summary>
		public MBItem[] GetLibrary(string path)
		{
			MBItem[] items=null;

			IMJViewItemAutomation view = jrmc.GetViewItem(path);
			int count=view.GetNumberChildren();
			if (count>0)
			{
				items=new MediaItemFolder[count];

				for (int i=0;i<count;i++)
				{
					items[i]=new MediaItemFolder(view.GetChild(i));
				}
			}
			else
			{
				IMJFilesAutomation files = view.GetFiles();
				count=files.GetNumberFiles();

				items=new MediaItemFile[count];

				for (int i=0;i<count;i++)
				{
					items[i]=new MediaItemFile(files.GetFile(i));
				}
			}

			return items;
		}
	}
}
