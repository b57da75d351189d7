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
				Console.WriteLine("Copied:     " + (total > 0 ? position * 100 / total : 100) + "%");
				return true;
			});
			Exception error = Garvenex.Error.GetLast();
			Console.WriteLine(error == null ? "Copy:       " + target + " (" + Garvenex.System.GetFileSize(target) + " bytes)" : "Copy failed: " + error.Message);
			Garvenex.System.DeleteAllCreatedTempFiles();
			#endregion

			return error == null ? 0 : 1;
		}
	}
}
