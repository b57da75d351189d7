/*
 * Pins down how Garvenex.Uri splits, escapes, resolves and serializes URIs, and how Pathes maps
 * them to native paths. Accessors such as Path, Filename and Query return unescaped text, while
 * EscapedPath and ToString keep percent-escapes. Each test traces one concrete URI through these.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Garvenex;
using Xunit;

namespace Interop.Tests
{
	public class UriTests
	{
		/// <summary>
		/// Drains a TypedEnum of names into an array.
		/// </summary>
		static string[] Names(TypedEnum<string> e)
		{
			var names = new System.Collections.Generic.List<string>();
			while (e.HasMore()) names.Add(e.GetNext());
			return names.ToArray();
		}

		[Fact]
		public void PartsOfAFullUri()
		{
			var uri = new Uri("http://me:pw@example.org:8080/a%20b/c.tar.gz?x=1&y=%C3%A9#top");
			Assert.Equal("http", uri.Scheme);
			Assert.Equal("example.org", uri.Host);
			// Port is a string, not a number.
			Assert.Equal("8080", uri.Port);
			Assert.Equal("me:pw", uri.UserInfo);
			Assert.Equal("/a b/c.tar.gz", uri.Path);
			Assert.Equal("/a%20b/c.tar.gz", uri.EscapedPath);
			Assert.Equal("c.tar.gz", uri.Filename);
			// Only the last dot counts, so c.tar.gz has the extension .gz.
			Assert.Equal(".gz", uri.FileExtension);
			// Query comes back unescaped, with the two escaped bytes becoming é.
			Assert.Equal("x=1&y=é", uri.Query);
			Assert.Equal("top", uri.Fragment);
			Assert.Equal(new[] { "x", "y" }, Names(uri.QueryNames));
			Assert.False(uri.IsFolder);
			Assert.False(uri.IsRelative);
			Assert.True(uri.HasQuery);
			// A file's parent is its escaped folder URI, with the user info and port kept.
			Assert.Equal("http://me:pw@example.org:8080/a%20b/", uri.ParentFolderURI.ToString());
		}

		[Fact]
		public void FromPartsEscapesThem()
		{
			// The two-part constructor escapes the path: the space becomes %20, and # becomes %23
			// instead of starting a fragment.
			var uri = new Uri("file", "/tmp/a b#1.txt");
			Assert.Equal("file:///tmp/a%20b%231.txt", uri.ToString());
			Assert.Equal("a b#1.txt", uri.Filename);
			Assert.False(uri.HasQuery);
		}

		[Fact]
		public void FolderAndFileUris()
		{
			var folder = new Uri("file:///a/b/");
			var file = new Uri("file:///a/b/c.txt");
			Assert.True(folder.IsFolder);
			Assert.False(folder.HasFilename);
			// Itemname is the last segment of a folder or file alike.
			Assert.Equal("b", folder.Itemname);
			Assert.Equal("c.txt", file.Itemname);
			Assert.Equal("file:///a/b/", file.FolderURI.ToString());
			Assert.Equal("file:///a/", folder.ParentFolderURI.ToString());
			// Equality is by value, so a derived folder URI equals one built from the literal.
			Assert.Equal(folder, file.FolderURI);
		}

		[Fact]
		public void RootHasNoParent()
		{
			var root = new Uri("file:///");
			Assert.True(root.IsRoot);
			Assert.True(root.IsRootFolder);
			Assert.False(root.HasParentFolder);
			// The parent of the root is the empty URI, not null.
			Assert.True(root.ParentFolderURI.IsEmpty);
			Assert.True(new Uri().IsEmpty);
		}

		[Fact]
		public void ResolveAndMakeRelative()
		{
			var folder = new Uri("file:///a/b/c/");
			// Resolving against a folder follows ../ and drops ./, so ../b.txt from /a/b/c/ goes
			// up to /a/b/.
			var resolved = new Uri(folder, new Uri("../b.txt"));
			Assert.Equal("file:///a/b/b.txt", resolved.ToString());
			Assert.Equal("file:///a/b/c/d/e.txt", new Uri(folder, new Uri("d/./e.txt")).ToString());

			var uri = new Uri("file:///a/x/y.txt");
			// MakeRelative changes the URI in place: from /a/b/c/ to /a/x/y.txt it goes up two
			// levels to /a/, then down.
			uri.MakeRelative(folder);
			Assert.True(uri.IsRelative);
			Assert.Equal("../../x/y.txt", uri.ToString());
			// Resolving the relative result gives back the absolute URI.
			Assert.Equal("file:///a/x/y.txt", new Uri(folder, uri).ToString());

			var other = new Uri("http://host/a/x/y.txt");
			// With another scheme and host, MakeRelative leaves the URI absolute.
			other.MakeRelative(folder);
			Assert.Equal("http://host/a/x/y.txt", other.ToString());
		}

		[Fact]
		public void SurvivesBinaryFormatter()
		{
			var uri = new Uri("file:///tmp/some%20file.txt");
			var formatter = new BinaryFormatter();
			using (var stream = new MemoryStream())
			{
				// The copy equals the original and still unescapes its filename.
				formatter.Serialize(stream, uri);
				stream.Position = 0;
				var copy = (Uri)formatter.Deserialize(stream);
				Assert.Equal(uri, copy);
				Assert.Equal("some file.txt", copy.Filename);
			}
		}
	}

	public class PathesTests
	{
		[Fact]
		public void NativePathRoundTrip()
		{
			using (var temp = new TempFolder())
			{
				string sFile = temp.File("some file.txt");
				Uri uri = Pathes.NativePathToUri(sFile);
				Assert.StartsWith("file:///", uri.ToString());
				Assert.EndsWith("/some%20file.txt", uri.ToString());
				Assert.Equal(sFile, Pathes.UriToNativePath(uri));
				Assert.Equal("file", Pathes.GetScheme(uri));
				Assert.Equal("some file.txt", Pathes.GetFilename(uri));
				Assert.Equal(".txt", Pathes.GetFileExtension(uri));
				// GetParentFolder gives a native path without a trailing slash, equal to the path
				// TempFolder made.
				Assert.Equal(temp.Path, Pathes.GetParentFolder(uri));

				Uri folder = Pathes.NativePathToUri(temp.Path);
				// temp.Path has no trailing slash, yet the converted URI is a folder.
				Assert.True(folder.IsFolder);
				Assert.Equal(folder, Pathes.GetParentFolderUri(uri));
				Assert.True(Pathes.IsChildOf(folder, uri));
				Assert.False(Pathes.IsChildOf(uri, folder));
				// IsChildOf also compares scheme and host, so the same path under http is not a
				// child.
				Assert.False(Pathes.IsChildOf(folder, new Uri("http://host" + folder.EscapedPath + "x.txt")));
			}
		}

		[Fact]
		public void FileNameWithoutExtension()
		{
			Assert.Equal("report", Pathes.GetFileNameWithoutExtension(new Uri("file:///tmp/report.pdf")));
			// A name without a dot is its own name without extension.
			Assert.Equal("README", Pathes.GetFileNameWithoutExtension(new Uri("file:///tmp/README")));
			Assert.False(Pathes.HasFileExtension(new Uri("file:///tmp/README")));
			Assert.False(Pathes.HasFilename(new Uri("file:///tmp/")));
		}
	}
}
