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
		private readonly string home = Environment.CurrentDirectory;

		protected Library()
		{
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
			for(IntPtr h = FindWindow(windowClass, null); h != IntPtr.Zero; h = FindWindow(windowClass, null))
				PostMessage(h, 0x10, UIntPtr.Zero, IntPtr.Zero);
		}

		protected static string[] Names(MBItem[] items)
		{
			return Array.ConvertAll(items, i => i.Name);
		}

		/// <summary>Names in order, for listings whose order the SQL leaves open among equal names.</summary>
		protected static string[] SortedNames(MBItem[] items)
		{
			string[] names = Names(items);
			Array.Sort(names, StringComparer.Ordinal);
			return names;
		}

		[DllImport("user32.dll")] protected static extern IntPtr FindWindow(string className, string windowName);
		[DllImport("user32.dll")] protected static extern bool PostMessage(IntPtr hWnd, uint msg, UIntPtr w, IntPtr l);
		[DllImport("user32.dll")] protected static extern bool IsIconic(IntPtr hWnd);
		[DllImport("user32.dll")] protected static extern bool IsWindow(IntPtr hWnd);
	}
}
