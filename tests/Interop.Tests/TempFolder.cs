/*
 * Makes a uniquely named folder under the system temp path, where File writes text files (creating
 * any sub-folders) and Dispose deletes the whole tree.
 */
using System;
using System.IO;

namespace Interop.Tests
{
	// A temporary folder of a test's own, removed on Dispose.
	public sealed class TempFolder : IDisposable
	{
		public string Path { get; }

		public TempFolder()
		{
			Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "interop-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path);
		}

		public string File(string sName, string sContent = "")
		{
			string sPath = System.IO.Path.Combine(Path, sName);
			// This is needed for names like DCIM/p.jpg whose folder does not exist yet.
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(sPath));
			System.IO.File.WriteAllText(sPath, sContent);
			return sPath;
		}

		public void Dispose()
		{
			if (Directory.Exists(Path))
				Directory.Delete(Path, true);
		}
	}
}
