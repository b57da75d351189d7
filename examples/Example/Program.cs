/*
 * Takes a file path from the command line and prints the parts of the URI built from it. Copies
 * the file into a new temp folder with a progress callback, then deletes the temp files. Looks up
 * discs from a four-track table of contents and lists each match's track titles. Only the copy's
 * error decides the exit code.
 */
using System;

namespace Example
{
	// A short tour of Garvenex.Interop and Portal.Interop over the stand-ins in stubs/.
	// Usage: mono Example.exe <native path of a file>
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: Example.exe <file>");
				return 1;
			}

			#region Uri from a native path
			Garvenex.Uri uri = Garvenex.Pathes.NativePathToUri(args[0]);
			Console.WriteLine("URI:        " + uri);
			Console.WriteLine("Scheme:     " + uri.Scheme);
			Console.WriteLine("Path:       " + uri.Path);
			Console.WriteLine("Filename:   " + uri.Filename);
			Console.WriteLine("Extension:  " + uri.FileExtension);
			Console.WriteLine("Parent:     " + uri.ParentFolderURI);
			#endregion

			#region Copy the file into a temp folder, printing progress
			Garvenex.Uri folder = Garvenex.System.CreateTempFolder("example-", "");
			Garvenex.Uri target = new Garvenex.Uri(folder + uri.EscapedFilename);
			Garvenex.System.CopyFile(uri, target, true, (position, total) =>
			{
				// A total of zero skips the division and prints 100; position 30 of total 120
				// prints 25.
				Console.WriteLine("Copied:     " + (total > 0 ? position * 100 / total : 100) + "%");
				return true;
			});
			Exception error = Garvenex.Error.GetLast();
			Console.WriteLine(error == null ? "Copy:       " + target + " (" + Garvenex.System.GetFileSize(target) + " bytes)" : "Copy failed: " + error.Message);
			Garvenex.System.DeleteAllCreatedTempFiles();
			#endregion

			#region FreeDB: a disc of the shipped catalogue, found by its table of contents
			var freedb = (Portal.FreeDB.FreeDB)Portal.PortalManager.CreatePortalByName("FreeDB");
			Portal.FreeDB.Query query = freedb.CreateQuery();
			long start = 0;
			foreach (long seconds in new long[] { 440, 590, 310, 665 })     // the track lengths; a second is 75 blocks
			{
				// Each track starts where the previous one ended, so the second starts at block
				// 33000 (440 × 75); only the first gets 150 as its third argument.
				query.AddTrack(start, seconds * 75, start == 0 ? 150 : 0);
				start += seconds * 75;
			}
			Portal.FreeDB.QueryResponse response = freedb.Query(query);
			for (int n = 0; n < response.Count; n++)
			{
				Portal.FreeDB.QueryResult disc = response.getResult(n);
				Console.WriteLine("Disc:       " + disc.ID + " (" + disc.Genre + "): " + disc.Artist + " - " + disc.AlbumName + ", " + disc.Year);
				Portal.FreeDB.ReadResponse tracks = freedb.Read(disc);
				for (int i = 0; i < tracks.TrackCount; i++)
					Console.WriteLine("  " + (i + 1) + ". " + tracks.getTitle(i));
			}
			#endregion

			// The disc lookup does not affect this result.
			return error == null ? 0 : 1;
		}
	}
}
