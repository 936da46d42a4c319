/*
 * Holds a library entry as a display name, an optional cover path and a table of named string
 * values filled by AddValue. The name also serves as UniqueKey.
 */
using System;
using System.Collections;

namespace com.Jallalia.MediaBridge.Plugin
{
	public class MBStringItem : MBItem
	{
		private string name;
		private string cover;
		private Hashtable values;
	
		public MBStringItem(string name)
		{
			this.name = name;
			values = new Hashtable();
		}

		public MBStringItem(string name, string cover) : this(name)
		{
			this.cover = cover;
		}

		/// <summary>
		/// Hashtable.Add throws if the same value name is added twice to one item.
		/// </summary>
		public void AddValue(string name, string val)
		{
			values.Add(name, val);
		}

		public string Cover
		{
			get
			{
				return cover;
			}

			set
			{
				cover = value;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		public string Album
		{
			get
			{
				return this["Album"];
			}
		}

		public string Artist
		{
			get
			{
				return this["Artist"];
			}
		}
		/// <summary>
		/// A missing key yields null. "Album Artist (auto)" is answered from the Artist value.
		/// </summary>
		public string this[string param]
		{
			get
			{

				if(param.Equals("Album Artist (auto)"))
					return (string) values["Artist"];
				
				return (string) values[param];
			}
		}

		public long Duration
		{
			get
			{
				try
				{
					// A missing Duration gives null, which Convert turns into 0. Text that is not
					// a number throws, and that also yields 0.
					return Convert.ToInt64(this["Duration"]);
				}
				catch(Exception)
				{
					return 0;
				}
			}
		}

		public int Rating
		{
			set
			{
			}

			get
			{
				return 0;
			}
		}

		/// <summary>
		/// The size is ignored, and the same cover path is returned for every size.
		/// </summary>
		public string GetAlbumCover(ImageSize size)
		{
			return AlbumCover;
		}

		public string AlbumCover
		{
			get
			{
				return cover;
			}
		}

		public bool IsFile
		{
			get
			{
				return false;
			}
		}

		public string UniqueKey
		{
			get
			{
				return name;
			}
		}

		public string Filename
		{
			get
			{
				return this["Filename"];
			}
		}
	}
}
