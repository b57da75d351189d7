/*
 * Exercises the Garvenex file-system layer against real temporary folders: copying, moving,
 * deleting, creating folders, temp files, the trash, path fixing, root and volume enumeration,
 * folder cursors and the last-error mechanism. Failures are not thrown but left as an exception in
 * Error.GetLast, so each call is checked right after it, before the next call replaces that value.
 * Paths reach the library as Uri values made by Pathes.NativePathToUri, and results are checked
 * back through System.IO on the native paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garvenex;
using Xunit;
using GSystem = Garvenex.System;
using Uri = Garvenex.Uri;

namespace Interop.Tests
{
	// Temp-file lists, environment variables and global instances are the process's: these run alone.
	[CollectionDefinition("Global state", DisableParallelization = true)]
	public class GlobalStateCollection { }

	[Collection("Global state")]
	public class SystemFileTests
	{
		/// <summary>
		/// Converts a native path to the library's Uri type, which every GSystem call here takes.
		/// </summary>
		static Uri U(string sPath) => Pathes.NativePathToUri(sPath);

		[Fact]
		public void CopyFileReportsProgressPerChunk()
		{
			using (var temp = new TempFolder())
			{
				// 200000 bytes is large enough for the copy to report progress more than once; the
				// assertions below rely on several callbacks, each with total 200000, the last at
				// full length.
				string src = temp.File("big.bin", new string('x', 200000));
				var positions = new List<long>();
				// The callback returns true to keep copying; returning false cancels, as the next
				// test shows.
				GSystem.CopyFile(U(src), U(Path.Combine(temp.Path, "copy.bin")), false, (pos, total) => { Assert.Equal(200000, total); positions.Add(pos); return true; });
				// Null means the copy left no error behind.
				Assert.Null(Error.GetLast());
				Assert.True(positions.Count > 1);
				Assert.Equal(200000, positions[positions.Count - 1]);
				Assert.True(GSystem.FileExists(U(Path.Combine(temp.Path, "copy.bin"))));
				Assert.Equal(200000, GSystem.GetFileSize(U(Path.Combine(temp.Path, "copy.bin"))));
			}
		}

		[Fact]
		public void CopyOntoExistingTargetAndCancel()
		{
			using (var temp = new TempFolder())
			{
				// Both files already exist, so a copy without overwrite has to be refused.
				Uri src = U(temp.File("a.txt", "new")), dst = U(temp.File("b.txt", "old"));
				// With overwrite false the copy fails: FileLoadException is left as the last error
				// and b.txt keeps "old".
				GSystem.CopyFile(src, dst, false, null);
				Assert.IsType<FileLoadException>(Error.GetLast());
				Assert.Equal("old", File.ReadAllText(Path.Combine(temp.Path, "b.txt")));
				// Overwrite true replaces the target and clears the last error.
				GSystem.CopyFile(src, dst, true, null);
				Assert.Null(Error.GetLast());
				Assert.Equal("new", File.ReadAllText(Path.Combine(temp.Path, "b.txt")));

				// The callback returns false on its first call, cancelling the copy; an error is
				// recorded and no c.txt remains, so the folder still holds only a.txt and b.txt.
				GSystem.CopyFile(src, U(Path.Combine(temp.Path, "c.txt")), false, (pos, total) => false);
				Assert.NotNull(Error.GetLast());
				Assert.Equal(2, Directory.GetFiles(temp.Path).Length);
			}
		}

		[Fact]
		public void MoveAcrossFoldersAndDelete()
		{
			using (var temp = new TempFolder())
			{
				string src = temp.File("one/a.txt", "a");
				// Writing a file into two creates that folder, so the move has an existing target
				// folder.
				temp.File("two/b.txt");
				GSystem.MoveFile(U(src), U(Path.Combine(temp.Path, "two/a.txt")), false);
				Assert.False(File.Exists(src));
				long last = 0;
				// Moving back with a callback: the one-byte file ends at position 1.
				GSystem.MoveFile(U(Path.Combine(temp.Path, "two/a.txt")), U(src), false, (pos, total) => { last = pos; return true; });
				Assert.Equal(1, last);
				Assert.Equal("a", File.ReadAllText(src));
				// Deleting a present file gives true; the second delete finds nothing, gives false
				// and leaves FileNotFoundException.
				Assert.True(GSystem.DeleteFile(U(src)));
				Assert.False(GSystem.DeleteFile(U(src)));
				Assert.IsType<FileNotFoundException>(Error.GetLast());
			}
		}

		[Fact]
		public void FoldersAndTempFiles()
		{
			using (var temp = new TempFolder())
			{
				// A URI ending in '/' names a folder; the same path without the slash is neither
				// folder nor file, as the two checks after it show.
				Uri deep = new Uri(U(temp.Path) + "x/y/z/");
				// True creates the missing parents x and y along with z.
				GSystem.CreateFolder(deep, true);
				Assert.True(GSystem.FolderExists(deep));
				Assert.False(GSystem.FolderExists(new Uri(U(temp.Path) + "x/y/z")));
				Assert.False(GSystem.FileExists(new Uri(U(temp.Path) + "x/y/z")));
				// Creating an existing folder with true fails with FileLoadException.
				GSystem.CreateFolder(deep, true);
				Assert.IsType<FileLoadException>(Error.GetLast());
				// A unique name is prefix, a counter from 1, then suffix: p1s first, then p2s once
				// p1s exists.
				Assert.EndsWith("/p1s/", GSystem.CreateFolderWithUniqueName(deep, "p", "s").ToString());
				Assert.EndsWith("/p2s/", GSystem.CreateFolderWithUniqueName(deep, "p", "s").ToString());
				// Removes x together with its subfolders in one call.
				Assert.True(GSystem.DeleteNonEmptyFolder(new Uri(U(temp.Path) + "x/")));
				Assert.False(Directory.Exists(Path.Combine(temp.Path, "x")));

				// The library picks where these go and tracks them, so DeleteAllCreatedTempFiles
				// removes both the file and the folder.
				Uri file = GSystem.CreateTempFile("it-", ".tmp"), folder = GSystem.CreateTempFolder("it-", "");
				Assert.EndsWith(".tmp", file.ToString());
				Assert.True(GSystem.FileExists(file) && GSystem.FolderExists(folder));
				GSystem.DeleteAllCreatedTempFiles();
				Assert.False(GSystem.FileExists(file) || GSystem.FolderExists(folder));
			}
		}

		[Fact]
		public void DeleteToRecycleBinUsesTheTrash()
		{
			using (var temp = new TempFolder())
			{
				// XDG_DATA_HOME is saved and pointed into the temp folder so the trash is made
				// under data/Trash; finally restores it even when an assertion throws.
				string old = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
				Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(temp.Path, "data"));
				try
				{
					// A space in the name checks that Trash/files keeps the plain name while the
					// .trashinfo Path line holds the escaped URI path.
					string file = temp.File("a b.txt", "a");
					Assert.True(GSystem.DeleteFileToRecycleBin(U(file)));
					Assert.False(File.Exists(file));
					Assert.True(File.Exists(Path.Combine(temp.Path, "data/Trash/files/a b.txt")));
					Assert.Contains("Path=" + U(file).EscapedPath, File.ReadAllText(Path.Combine(temp.Path, "data/Trash/info/a b.txt.trashinfo")));
				}
				finally { Environment.SetEnvironmentVariable("XDG_DATA_HOME", old); }
			}
		}

		[Fact]
		public void FixInvalidCharsAndConvertUri()
		{
			// Each of < > : " | ? * / \ is replaced, so ten letters joined by nine such characters
			// give nine underscores.
			Assert.Equal("a_b_c_d_e_f_g_h_i_j", GSystem.FixInvalidCharsInFilename("a<b>c:d\"e|f?g*h/i\\j", "_"));
			// With true the drive colon and both separators survive and only '?' is replaced.
			Assert.Equal("C:\\dir/x_y.txt", GSystem.FixInvalidCharsInPath("C:\\dir/x?y.txt", "_", true));
			// Without it the colon after C is replaced too, while the backslash stays.
			Assert.Equal("C_\\dir", GSystem.FixInvalidCharsInPath("C:\\dir", "_"));

			// A URI under the source folder keeps its relative part, escapes included, beneath the
			// destination folder.
			Assert.Equal("file:///dst/a/b%20c.txt", GSystem.ConvertUriFromSourceToDestinationFolder("file:///src/a/b%20c.txt", "file:///src/", "file:///dst/").ToString());
			// A URI outside the source folder gives null.
			Assert.Null(GSystem.ConvertUriFromSourceToDestinationFolder("file:///other/b.txt", "file:///src/", "file:///dst/"));
		}
	}

	public class FileSystemManagerTests
	{
		/// <summary>
		/// Drains an enumerator-style function: calls next until it returns null and collects each
		/// URI as a string.
		/// </summary>
		static List<string> All(Func<Uri> next)
		{
			var list = new List<string>();
			for (Uri u = next(); u != null; u = next()) list.Add(u.ToString());
			return list;
		}

		[Fact]
		public void RootsAndTraceFromRoot()
		{
			using (var temp = new TempFolder())
			{
				var roots = FileSystemManager.GetRootURIEnum();
				Assert.Contains("file:///", All(() => FileSystemManager.GetNextRootURI(roots)));
				Uri file = Pathes.NativePathToUri(temp.File("sub/a.txt"));
				var chain = FileSystemManager.GetTraceFromRootEnum(file);
				var trace = All(() => FileSystemManager.GetNextTraceFromRootUri(chain));
				Assert.Equal("file:///", trace[0]);
				Assert.Equal(file.ToString(), trace[trace.Count - 1]);
				for (int i = 1; i < trace.Count; i++) Assert.Equal(trace[i - 1], new Uri(trace[i]).ParentFolderURI.ToString());
			}
		}

		[Fact]
		public void CursorWithMask()
		{
			using (var temp = new TempFolder())
			{
				// Names with a slash create the subfolder sub as well.
				foreach (var name in new[] { "b.txt", "A.md", "c.jpg", ".hidden.txt", "sub/x.txt", "sub/y.jpg" }) temp.File(name, "1");
				File.SetAttributes(Path.Combine(temp.Path, "b.txt"), FileAttributes.ReadOnly);
				Uri folder = Pathes.NativePathToUri(temp.Path);
				// The mask holds patterns split by ';'; *.MD matches A.md, so matching ignores
				// case.
				var cursor = FileSystemManager.CreateFolderContentsCursor(folder, "*.txt;*.MD");
				Assert.Equal(0, cursor.GetFileType());
				var names = new List<string>();
				FileObjectCursor sub = null;
				while (cursor.Next())
				{
					// Each entry is recorded with " h" when hidden and " r" when read-only.
					names.Add(cursor.GetName() + (cursor.IsHidden() ? " h" : "") + (cursor.IsReadOnly() ? " r" : ""));
					if (cursor.IsFolder()) sub = cursor.CreateSubFolderCursor();
				}
				// c.jpg is filtered out by the mask, but the folder sub is listed; entries come
				// sorted by name.
				Assert.Equal(new[] { ".hidden.txt h", "A.md", "b.txt r", "sub" }, names);
				// The subfolder cursor yields two entries, so y.jpg appears despite the parent's
				// mask.
				Assert.True(sub.Next());
				Assert.Equal("x.txt", sub.GetName());
				Assert.True(sub.Next());
				Assert.False(sub.Next());
				// A cursor on a file rather than a folder is null.
				Assert.Null(FileSystemManager.CreateFolderContentsCursor(new Uri(folder + "b.txt")));
				// Without a mask all five top-level entries count: the three plain files, the
				// hidden file and sub.
				var all = FileSystemManager.CreateVirtualFolderContentsCursor(folder);
				int count = 0;
				while (all.Next()) count++;
				Assert.Equal(5, count);

				var obj = FileSystemManager.GetFileObject(new Uri(folder + "sub/"));
				Assert.True(obj.IsFolder() && obj.MightContainFolders());
				// A folder asked with true reports the open-folder icon.
				Assert.Equal("icon:folder-open", obj.GetIconURI(true).ToString());
				Assert.True(FileSystemManager.FileExists(new Uri(folder + "c.jpg")));
				// c.jpg is a file, so the folder form of its URI is not a folder.
				Assert.False(FileSystemManager.FolderExists(new Uri(folder + "c.jpg/")));
				Assert.True(FileSystemManager.FolderExists(new Uri(folder + "sub/")));
			}
		}

		[Fact]
		public void VolumesAndSpace()
		{
			using (var temp = new TempFolder())
			{
				Uri folder = Pathes.NativePathToUri(temp.Path);
				// The temp folder's volume; its Id must also appear in the global ID enumeration.
				FileSystemVolume volume = FileSystemManager.GetVolumeFromURI(folder);
				Assert.True(FileSystemManager.IsVolumeID(volume.Id));
				var ids = FileSystemManager.GetVolumeIDEnum();
				var idList = new List<string>();
				// The ID enumeration also ends with null.
				for (string id; (id = FileSystemManager.GetNextVolumeID(ids)) != null;) idList.Add(id);
				Assert.Contains(volume.Id, idList);
				Assert.Equal(volume.DeviceName, FileSystemManager.GetVolume(volume.Id).DeviceName);
				Assert.NotEmpty(volume.Label);
				var mounts = volume.GetMountURIEnum();
				// Some mount point of the volume has to be a prefix of the folder's URI.
				Assert.Contains(All(() => FileSystemVolume.GetNextMountURI(mounts)), m => folder.ToString().StartsWith(m));
				Assert.True(volume.FreeSpace > 0);
				Assert.True(FileSystemManager.GetAvailableSpaceInFolder(folder) > 0);
				// No serial number is found for this folder, so null.
				Assert.Null(volume.GetPhysicalSerialNumber(folder));

				var listener = new Listener();
				Assert.True(FileSystemManager.AddVolumeListener(listener));
				// Adding the same listener a second time is refused with false.
				Assert.False(FileSystemManager.AddVolumeListener(listener));
				FileSystemManager.RemoveVolumeListener(listener);
			}
		}

		class Listener : Garvenex.Interfaces.IFileSystemVolumeListener
		{
			public void OnVolumeAdded(string sAddedUri) { }
			public void OnVolumeRemoved(string sRemovedUri) { }
		}
	}

	public class FileSystemWin32Tests
	{
		[Fact]
		public void BrowseCopyAndToFileUri()
		{
			using (var temp = new TempFolder())
			{
				Uri file = Pathes.NativePathToUri(temp.File("a.txt", "hello"));
				// Uses the Win32 file system directly rather than through FileSystemManager.
				var fs = new Garvenex.FileSystems.FileSystemWin32();
				var roots = fs.CreateRootURIEnum();
				Assert.Equal("file:///", fs.GetNext(roots).ToString());
				Assert.Null(fs.GetNext(roots));

				var obj = fs.CreateFileObject(file);
				Assert.True(obj.IsFile());
				Assert.Equal("a.txt", obj.GetName());
				// The file icon URI carries the extension as a query.
				Assert.Equal("icon:file?ext=.txt", obj.GetIconURI(false).ToString());
				// The modified time is in microseconds; dividing by 1000 gives milliseconds, and
				// the converted time must lie within a second of the native write time.
				var modified = Utils.getDateTimeFromGarvenexTime(obj.GetModifiedTimeMicros() / 1000);
				Assert.True(Math.Abs((modified - File.GetLastWriteTimeUtc(file.Path)).TotalSeconds) < 1);

				// The folder holds only a.txt, so the first Next yields its URI.
				var cursor = fs.CreateFolderContentsCursor(file.FolderURI);
				Assert.True(cursor.Next());
				Assert.Equal(file, cursor.GetURI());

				fs.CopyFile(file, new Uri(file.FolderURI + "b.txt"));
				Assert.Equal("hello", File.ReadAllText(Path.Combine(temp.Path, "b.txt")));

				string home = Pathes.NativePathToUri(Environment.GetEnvironmentVariable("HOME")).ToString().TrimEnd('/');
				Assert.Equal(home + "/x%20y.txt", fs.ToFileUri(new Uri("computer://home/x%20y.txt")).ToString());
				// A file: URI passes through unchanged, also with the FileSystemWin32 in the
				// Garvenex namespace.
				Assert.Equal(file, new Garvenex.FileSystemWin32().ToFileUri(file));
				Assert.Null(fs.ToFileUri(new Uri("computer://nowhere/")));
			}
		}
	}

	[Collection("Global state")]
	public class ErrorTests
	{
		[Fact]
		public void LastErrorMapsToExceptions()
		{
			using (var temp = new TempFolder())
			{
				Uri missing = Pathes.NativePathToUri(Path.Combine(temp.Path, "missing.txt"));
				// Copying a missing source leaves FileNotFoundException, which
				// ThrowLastIfAvailable then throws.
				GSystem.CopyFile(missing, Pathes.NativePathToUri(Path.Combine(temp.Path, "b.txt")), false, null);
				Assert.Throws<FileNotFoundException>(() => Error.ThrowLastIfAvailable());
				// With false, creating an existing folder is no error, unlike with true above.
				GSystem.CreateFolder(Pathes.NativePathToUri(temp.Path), false);
				Assert.Null(Error.GetLast());

				Assert.True(Debug.WriteLine("FileSystemTests: debug output"));
				CrashHandler.init(Path.Combine(temp.Path, "crash.log"), "Interop.Tests", "1.0");
				int nPid = System.Diagnostics.Process.GetCurrentProcess().Id;
				// True makes the own process recordable; after CleanupGlobalInstances the plain
				// lookup finds nothing.
				Assert.NotNull(Garvenex.Media.System.GetRecordableAppByProcessId(nPid, true));
				Utils.CleanupGlobalInstances();
				Assert.Null(Garvenex.Media.System.GetRecordableAppByProcessId(nPid));
				// Root enumeration still works after the global cleanup.
				Assert.Equal("file:///", FileSystemManager.GetNextRootURI(FileSystemManager.GetRootURIEnum()).ToString());
			}
		}
	}
}
