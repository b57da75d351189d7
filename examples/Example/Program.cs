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

			return 0;
		}
	}
}
