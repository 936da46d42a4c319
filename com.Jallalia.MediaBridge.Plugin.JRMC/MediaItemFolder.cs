/*
 * Wraps a library view node as an MBItem. Its name comes from the view, while Artist, Album, cover
 * art and indexed fields are borrowed from the first file under the view. File-only values are
 * fixed defaults: Filename and UniqueKey are null, Rating and Duration are zero, and rating writes
 * are ignored.
 */
using MediaJukebox;

namespace com.Jallalia.MediaBridge.Plugin.JRMC
{
	/// <summary>
	/// Media Item class for folder
	/// </summary>
	public class MediaItemFolder : MBItem
	{
		IMJViewItemAutomation view;
		MBItem firstChild=null;

		public MediaItemFolder(IMJViewItemAutomation view)
		{
			this.view=view;
		}

		public bool IsFile
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Fetched lazily and cached once found. When the view has no files it stays null, and the
		/// lookup runs again on the next access.
		/// </summary>
		MBItem FirstChild
		{
			get
			{
				if(firstChild==null)
				{
					IMJFilesAutomation files=view.GetFiles();
					if(files.GetNumberFiles()>0)
						firstChild=new MediaItemFile(files.GetFile(0));
				}
	
				return firstChild;
			}
		}

		public string this[string param]
		{
			get
			{
				return FirstChild[param];
			}
		}

		public string Filename
		{
			get
			{
				return null;
			}
		}

		public string UniqueKey
		{
			get
			{
				return null;
			}
		}

		public int Rating
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}

		public string Artist
		{
			get
			{
				return FirstChild.Artist;
			}
		}

		public string Album
		{
			get
			{
				return FirstChild.Album;
			}
		}

		public long Duration
		{
			get
			{
				return 0;
			}
		}

		public string Name
		{
			get
			{
				return view.GetName();
			}
		}

		public string GetAlbumCover(ImageSize size)
		{
			return FirstChild.GetAlbumCover(size);
		}

		public string AlbumCover
		{
			get
			{
				return GetAlbumCover(ImageSize.File);
			}
		}
	}
}
