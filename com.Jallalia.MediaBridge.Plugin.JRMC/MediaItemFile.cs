/*
 * Wraps one player file as an MBItem and reads each value live from the automation object rather
 * than copying it. The string indexer lets callers ask for any field by name. Zone.CurrentItem
 * compares UniqueKey to decide whether to reuse a wrapper.
 */
using System;
using MediaJukebox;

namespace com.Jallalia.MediaBridge.Plugin.JRMC
{
	/// <summary>
	/// Media Item class for file
	/// </summary>
	public class MediaItemFile : MBItem
	{
		IMJFileAutomation file;

		public MediaItemFile(IMJFileAutomation file)
		{
			this.file=file;
		}

		public bool IsFile
		{
			get
			{
				return true;
			}
		}

		public string Filename
		{
			get
			{
				return file.Filename;
			}
		}

		/// <summary>
		/// Album, Artist and Track go through the typed properties, and Year, Month and Day map to
		/// the player's date fields. Any other name is passed to Get unchanged.
		/// </summary>
		public string this[string param]
		{
			get
			{
				switch(param)
				{
					case "Album":
						return Album;

					case "Artist":
						return Artist;

					case "Track":
						return Name;

					case "Year":
						return file.Get("Date (year)",true);

					case  "Month":
						return file.Get("Date (month)",true);

					case "Day":
						return file.Get("Date (day)",true);
				}
	
				return file.Get(param,true);
			}
		}

		public string UniqueKey
		{
			get
			{
				return Convert.ToString(file.GetKey());
			}
		}

		public int Rating
		{
			get
			{
				return file.Rating;
			}
			set
			{
				file.Rating=value;
			}
		}

		public string Artist
		{
			get
			{
				return file.Artist;
			}
		}

		public string Album
		{
			get
			{
				return file.Album;
			}
		}

		public long Duration
		{
			get
			{
				return file.Duration;
			}
		}

		public string Name
		{
			get
			{
				return file.Name;
			}
		}

		/// <summary>
		/// The ImageSize value is cast straight to MJImageFileFlags, so both enums must keep
		/// matching numbers.
		/// </summary>
		public string GetAlbumCover(ImageSize size)
		{
			return file.GetImageFile((MJImageFileFlags) size);
		}

		public string AlbumCover
		{
			get
			{
				return file.GetImageFile(MJImageFileFlags.BestAvailable);
			}
		}
	}
}
