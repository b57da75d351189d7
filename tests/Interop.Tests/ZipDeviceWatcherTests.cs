/*
 * Runs Garvenex file systems through one cursor API: a zip archive, and a device folder chosen by
 * the GARVENEX_STANDIN_DEVICE variable. It also checks FileWatcher events, file types and icons.
 * Browse turns root enumerations and folder cursors into name lists, so each check is a single
 * Assert.Equal. Device tests set the variable around their body with WithDevice and register with
 * the global FileSystemManager, hence their own collection. Watcher tests poll a listener, because
 * events arrive asynchronously.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Garvenex;
using Garvenex.FileSystems;
using Garvenex.Interfaces;
using Xunit;
using Uri = Garvenex.Uri;

namespace Interop.Tests
{
	static class Browse
	{
		public static List<string> Roots(FileSystem fs)
		{
			var e = fs.CreateRootURIEnum();
			var roots = new List<string>();
			// GetNext returns null once the enumeration is exhausted.
			for (Uri u; (u = fs.GetNext(e)) != null;) roots.Add(u.ToString());
			return roots;
		}

		// The names in a cursor; the cursor of the named sub-folder, if any.
		public static List<string> Names(FileObjectCursor cursor, string sSub, out FileObjectCursor sub)
		{
			var names = new List<string>();
			sub = null;
			while (cursor.Next())
			{
				names.Add(cursor.GetName());
				// The sub-folder cursor is made while the cursor stands on that entry, before Next
				// moves it on. A later entry with the same name would replace it.
				if (cursor.GetName() == sSub) sub = cursor.CreateSubFolderCursor();
			}
			return names;
		}
	}

	public class ZipFileSystemTests
	{
		[Fact]
		public void BrowseAndCopyOutOfSubFolder()
		{
			using (var temp = new TempFolder())
			{
				byte[] data = new byte[5000];
				// A fixed seed and NoCompression let the 5000 bytes check a raw copy against a
				// known array.
				new Random(4).NextBytes(data);
				string zip = Path.Combine(temp.Path, "a b.zip");
				using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
				{
					using (var w = new StreamWriter(archive.CreateEntry("a.txt").Open())) w.Write(new string('z', 3000));
					// The entry is nested two folders deep with no folder entries of its own, so
					// dir and sub must come from its path.
					using (var s = archive.CreateEntry("dir/sub/b.bin", CompressionLevel.NoCompression).Open()) s.Write(data, 0, data.Length);
				}
				var fs = new ZipFileSystem(Pathes.NativePathToUri(zip));
				string root = "zip://" + Pathes.NativePathToUri(zip).EscapedPath + "!/";
				Assert.Equal(new[] { root }, Browse.Roots(fs));

				// Root entries list as a.txt then dir, and the dir cursor is kept for the next
				// step.
				Assert.Equal(new[] { "a.txt", "dir" }, Browse.Names(fs.CreateFolderContentsCursor(new Uri(root)), "dir", out var dir));
				Assert.Equal(new[] { "sub" }, Browse.Names(dir, "sub", out var sub));
				Assert.True(sub.Next());
				Assert.Equal("b.bin", sub.GetName());
				Assert.Equal(root + "dir/sub/b.bin", sub.GetURI().ToString());
				fs.CopyFile(sub.GetURI(), Pathes.NativePathToUri(Path.Combine(temp.Path, "b.bin")));
				Assert.Equal(data, File.ReadAllBytes(Path.Combine(temp.Path, "b.bin")));

				// A URI ending in / gives a folder object even though no dir/ entry exists.
				Assert.True(fs.CreateFileObject(new Uri(root + "dir/")).IsFolder());
				fs.CopyFile(new Uri(root + "a.txt"), Pathes.NativePathToUri(Path.Combine(temp.Path, "a.txt")));
				// a.txt was written at the default compression level, so this copy goes through
				// decompression.
				Assert.Equal(new string('z', 3000), File.ReadAllText(Path.Combine(temp.Path, "a.txt")));
			}
		}

		[Fact]
		public void MissingOrCorruptZipGivesNoInstance()
		{
			using (var temp = new TempFolder())
			{
				// A missing archive gives a zero Instance instead of an exception, and the cause
				// goes to Error.GetLast.
				Assert.Equal(IntPtr.Zero, new ZipFileSystem(Pathes.NativePathToUri(Path.Combine(temp.Path, "none.zip"))).Instance);
				Assert.IsType<FileNotFoundException>(Error.GetLast());
				// A file that is not a zip fails the same way, checked by its message.
				Assert.Equal(IntPtr.Zero, new ZipFileSystem(Pathes.NativePathToUri(temp.File("bad.zip", "no zip"))).Instance);
				Assert.Contains("not a readable zip", Error.GetLast().Message);
			}
		}
	}

	// GARVENEX_STANDIN_DEVICE and the file-system manager's roots are the process's.
	[Collection("Global state")]
	public class StandInDeviceTests
	{
		static void WithDevice(string sFolder, Action action)
		{
			// The old value is restored in finally; null removes the variable if it was unset.
			string old = Environment.GetEnvironmentVariable("GARVENEX_STANDIN_DEVICE");
			Environment.SetEnvironmentVariable("GARVENEX_STANDIN_DEVICE", sFolder);
			try { action(); }
			finally { Environment.SetEnvironmentVariable("GARVENEX_STANDIN_DEVICE", old); }
		}

		[Fact]
		public void BrowseRegisterAndCopy()
		{
			using (var temp = new TempFolder())
			{
				// The device folder gets a DCIM sub-folder holding one photo.
				temp.File("DCIM/p.jpg", "jpeg");
				WithDevice(temp.Path, () =>
				{
					Assert.True(FileSystemImagingWin32.IsAvailable());
					var fs = new FileSystemImagingWin32();
					// The device shows up as a single wpd root whose host is standin.
					Assert.Equal(new[] { "wpd://standin/" }, Browse.Roots(fs));
					Assert.Equal(new[] { "DCIM" }, Browse.Names(fs.CreateFolderContentsCursor(new Uri("wpd://standin/")), "DCIM", out var dcim));
					Assert.True(dcim.Next());
					Assert.Equal("wpd://standin/DCIM/p.jpg", dcim.GetURI().ToString());
					fs.CopyFile(dcim.GetURI(), Pathes.NativePathToUri(Path.Combine(temp.Path, "copy.jpg")));
					Assert.Equal("jpeg", File.ReadAllText(Path.Combine(temp.Path, "copy.jpg")));

					// Registering adds roots to the process-wide FileSystemManager. Through it the
					// device appears under a readable host name with its space escaped, next to
					// the wmd root.
					Assert.True(FileSystemImagingWin32.RegisterToFileSystemManager(true));
					Assert.True(FileSystemWmdWin32.RegisterToFileSystemManager());
					Assert.Equal(new[] { "wmd://standin/" }, Browse.Roots(new FileSystemWmdWin32()));
					var roots = FileSystemManager.GetRootURIEnum();
					var all = new List<string>();
					for (Uri u; (u = FileSystemManager.GetNextRootURI(roots)) != null;) all.Add(u.ToString());
					Assert.Contains("wpd://Stand-in%20Device/", all);
					Assert.Contains("wmd://standin/", all);
					// FileExists maps the readable URI back to the device file.
					Assert.True(FileSystemManager.FileExists(new Uri("wpd://Stand-in%20Device/DCIM/p.jpg")));
				});
			}
		}

		[Fact]
		public void ConvertUrisBothWaysAndWithoutDevice()
		{
			using (var temp = new TempFolder())
			{
				Uri system = new Uri("wpd://standin/DCIM/p.jpg"), human = new Uri("wpd://Stand-in%20Device/DCIM/p.jpg"), other = new Uri("http://example.org/p.jpg");
				WithDevice(temp.Path, () =>
				{
					// Conversion swaps only the host between its system and readable forms. A
					// non-device URI gives null one way and comes back unchanged the other way.
					Assert.Equal(human, FileSystemImagingWin32.ConvertToHumanReadableURI(system));
					Assert.Equal(system, FileSystemImagingWin32.ConvertToSystemURI(human));
					Assert.Null(FileSystemImagingWin32.ConvertToSystemURI(other));
					Assert.Equal(other, FileSystemImagingWin32.ConvertToHumanReadableURI(other));
				});
				// With the variable unset, the file system still reports itself available but has
				// no roots, and conversions give null.
				WithDevice(null, () =>
				{
					Assert.True(FileSystemImagingWin32.IsAvailable());
					Assert.Empty(Browse.Roots(new FileSystemImagingWin32()));
					Assert.Null(FileSystemImagingWin32.ConvertToSystemURI(human));
					// With false as the second argument and no device, the result is null.
					Assert.Null(FileSystemImagingWin32.ConvertToHumanReadableURI(system, false));
				});
			}
		}
	}

	public class FileWatcherTests
	{
		/// <summary>
		/// A listener recording each event as a string: the event type and URI, or Renamed with the
		/// old and new URI.
		/// </summary>
		class Recorder : IFileWatcherListener
		{
			public readonly List<string> Events = new List<string>();
			/// <summary>
			/// The lock is needed because events are appended while the test thread reads the list.
			/// </summary>
			public override void OnChanged(string sUri, EventType type) { lock (Events) Events.Add(type + " " + sUri); }
			public override void OnRenamed(string sUri, string sNewUri) { lock (Events) Events.Add("Renamed " + sUri + " " + sNewUri); }

			public void WaitFor(string sEvent)
			{
				// Polls up to 500 times at 10 ms, about 5 seconds, then asserts under the lock and
				// lists every event on failure.
				for (int i = 0; i < 500 && !Has(sEvent); i++) Thread.Sleep(10);
				lock (Events) Assert.True(Events.Contains(sEvent), sEvent + " not in: " + string.Join(", ", Events));
			}

			public bool Has(string sEvent) { lock (Events) return Events.Contains(sEvent); }
		}

		[Fact]
		public void EventsInSubFolderUntilRemoved()
		{
			using (var temp = new TempFolder())
			{
				Directory.CreateDirectory(Path.Combine(temp.Path, "sub/d1"));
				string folder = Pathes.NativePathToUri(temp.Path).ToString(), a = Path.Combine(temp.Path, "sub/a.txt");
				var recorder = new Recorder();
				// With true, changes inside sub/ are reported.
				using (var watcher = new FileWatcher(new Uri(folder), true))
				{
					Assert.True(watcher.AddListener(recorder));
					// Adding the same listener again returns false.
					Assert.False(watcher.AddListener(recorder));
					File.WriteAllText(a, "1");
					recorder.WaitFor("Created " + folder + "sub/a.txt");
					File.AppendAllText(a, "2");
					recorder.WaitFor("Changed " + folder + "sub/a.txt");
					// Mono's File.Move links and unlinks; Directory.Move renames.
					Directory.Move(Path.Combine(temp.Path, "sub/d1"), Path.Combine(temp.Path, "sub/d2"));
					// A folder rename reports both URIs with trailing slashes.
					recorder.WaitFor("Renamed " + folder + "sub/d1/ " + folder + "sub/d2/");
					File.Delete(a);
					recorder.WaitFor("Deleted " + folder + "sub/a.txt");

					// After RemoveListener nothing reaches the recorder: the count is taken, a
					// file is written, and 300 ms later the count is unchanged.
					watcher.RemoveListener(recorder);
					int count = recorder.Events.Count;
					File.WriteAllText(a, "3");
					Thread.Sleep(300);
					Assert.Equal(count, recorder.Events.Count);
				}
			}
		}

		[Fact]
		public void AddUriAndClear()
		{
			using (var temp = new TempFolder())
			{
				var recorder = new Recorder();
				using (var watcher = new FileWatcher())
				{
					Assert.True(watcher.AddListener(recorder));
					// Watching an existing folder succeeds, and a missing folder is refused with
					// false.
					Assert.True(watcher.AddUri(Pathes.NativePathToUri(temp.Path), false));
					Assert.False(watcher.AddUri(new Uri(Pathes.NativePathToUri(temp.Path) + "missing/"), false));
					temp.File("x.txt");
					recorder.WaitFor("Created " + Pathes.NativePathToUri(temp.Path) + "x.txt");
					// After Clear, nothing about y.txt is reported within 300 ms.
					Assert.True(watcher.Clear());
					temp.File("y.txt");
					Thread.Sleep(300);
					lock (recorder.Events) Assert.DoesNotContain(recorder.Events, e => e.Contains("y.txt"));
				}
				// The constructor does not throw for a missing folder, and IsValid reports the
				// failure.
				Assert.False(new FileWatcher(new Uri(Pathes.NativePathToUri(temp.Path) + "missing/"), false).IsValid());
			}
		}
	}

	public class FileTypeTests
	{
		[Fact]
		public void TypesFromExtensionAndUri()
		{
			// The extension is matched with or without a dot and in any case.
			foreach (string ext in new[] { "txt", ".TXT" })
			{
				FileType type = FileTypesManager.GetFileTypeFromExtension(ext);
				// The display name is the upper-case extension followed by File, and no
				// application is associated.
				Assert.Equal("TXT File", type.DisplayName);
				Assert.Equal("icon:file?ext=.txt", type.IconUri.ToString());
				Assert.Null(type.AssociatedApplicationName);
				Assert.Null(type.AssociatedApplicationUri);
			}
			Assert.Equal("JPG File", FileTypesManager.GetFileTypeFromUri(new Uri("file:///x/a%20b.jpg")).DisplayName);
			FileType none = FileTypesManager.GetFileTypeFromUri(new Uri("file:///x/README"));
			// Without an extension the type falls back to File and the plain icon URI.
			Assert.Equal("File", none.DisplayName);
			Assert.Equal("icon:file", none.IconUri.ToString());
		}

		[Fact]
		public void LoadIconIsBlankOfTheAskedSize()
		{
			using (var temp = new TempFolder())
			{
				GarvenexImageObject icon = GarvenexImageObject.LoadIcon(Pathes.NativePathToUri(temp.File("a.txt")), new System.Drawing.Size(16, 24));
				Assert.Equal(16, icon.GetWidth());
				Assert.Equal(24, icon.GetHeight());
				// A stride of 64 for width 16 means 4 bytes a pixel, so the buffer is 64 × 24 =
				// 1536 bytes, all zero.
				Assert.Equal(64, icon.GetStride());
				byte[] pixels = new byte[64 * 24];
				Marshal.Copy(icon.GetBuffer(), pixels, 0, pixels.Length);
				Assert.True(pixels.All(b => b == 0));
				// icon: URIs load as well, while a missing file gives null.
				Assert.NotNull(GarvenexImageObject.LoadIcon(new Uri("icon:folder"), new System.Drawing.Size(32, 32)));
				Assert.Null(GarvenexImageObject.LoadIcon(Pathes.NativePathToUri(Path.Combine(temp.Path, "missing.txt")), new System.Drawing.Size(16, 16)));
			}
		}
	}
}
