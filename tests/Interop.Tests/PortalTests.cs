/*
 * Tests the portal manager and its FreeDB, Discogs, Facebook, Ellavo and image-cache portals,
 * pointing each portal's login host at a temporary folder holding a catalogue the test writes.
 * Portals are made by index, name or URI; a failure returns an empty base Portal and sets
 * PortalManager.LastErrorCode. FreeDB queries are built from a table of contents, answered once
 * per matching genre, cached until ClearCache, and can be cancelled through the Callback event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Portal;
using Portal.Discogs;
using Portal.FreeDB;
using Xunit;
using static Portal.Types;

namespace Interop.Tests
{
	public class PortalTests
	{
		// A FreeDB disc of a catalogue of the test's own: freedb/<genre>/<disc id>, xmcd.
		static void Disc(TempFolder folder, string genre, string id, string title, params string[] tracks)
		{
			// Every disc gets year 1999; the title is "artist / album", and a track title may
			// carry its own artist before " / ".
			string text = "# xmcd\nDISCID=" + id + "\nDTITLE=" + title + "\nDYEAR=1999\n";
			for (int i = 0; i < tracks.Length; i++) text += "TTITLE" + i + "=" + tracks[i] + "\n";
			folder.File(Path.Combine("freedb", genre, id), text);
		}

		// A portal whose stand-in server reads the catalogue in the folder.
		static T Create<T>(string name, TempFolder folder) where T : global::Portal.Portal
		{
			var portal = (T)PortalManager.CreatePortalByName(name);
			// The login host becomes the folder's file URI, where the catalogue lies.
			portal.SetParam(Param.ParamLoginHostURI, new System.Uri(folder.Path).AbsoluteUri);
			return portal;
		}

		// Blocks 0, 15000 and 30000, 22500 long: with the 2-second lead-in the tracks start at seconds 2, 202, 402
		// (digit sums 2 + 4 + 6 = 0x0c); the disc is 702 - 2 = 700 seconds long (0x2bc); 3 tracks.
		const string KnownId = "0c02bc03";

		static Query KnownToc(FreeDB freedb)
		{
			Query query = freedb.CreateQuery();
			query.AddTrack(0, 15000, 150);
			query.AddTrack(15000, 15000, 0);
			query.AddTrack(30000, 22500, 0);
			return query;
		}

		[Fact]
		public void ManagerMakesTheSevenPortals()
		{
			var types = new[] { typeof(FreeDB), typeof(Discogs), typeof(global::Portal.Facebook.Facebook), typeof(global::Portal.Picasa.Picasa),
				typeof(global::Portal.Ellavo.Ellavo), typeof(global::Portal.Youtube.Youtube), typeof(global::Portal.Dailymotion.Dailymotion) };
			var names = new[] { "FreeDB", "Discogs", "Facebook", "Picasa", "Ellavo", "Youtube", "Dailymotion" };
			// Index 7 is past the last portal, which the next test uses.
			Assert.Equal(7, PortalManager.Count);
			for (int i = 0; i < names.Length; i++)
			{
				var portal = PortalManager.CreatePortal(i);
				Assert.IsType(types[i], portal);
				Assert.Equal(names[i], portal.Name);
				// Names match ignoring case, and each portal's own URI creates the same type.
				Assert.IsType(types[i], PortalManager.CreatePortalByName(names[i].ToUpperInvariant()));
				Assert.IsType(types[i], PortalManager.CreatePortalByURI(portal.URI.ToString()));
			}
		}

		[Fact]
		public void AnUnknownPortalIsAnEmptyPortal()
		{
			// An unknown name, index 7 and a foreign URI each yield a base Portal with a zero
			// instance and CREATING_PORTAL.
			foreach (var portal in new[] { PortalManager.CreatePortalByName("Myspace"), PortalManager.CreatePortal(7), PortalManager.CreatePortalByURI("https://example.org/") })
			{
				Assert.Equal(ERROR_TYPE.CREATING_PORTAL, PortalManager.LastErrorCode);
				Assert.Equal("CREATING_PORTAL", PortalManager.LastErrorType);
				Assert.Equal(typeof(global::Portal.Portal), portal.GetType());
				Assert.Equal(IntPtr.Zero, portal.Instance);
			}
		}

		[Fact]
		public void LanguagesComeFromTheLanguageFolder()
		{
			using (var folder = new TempFolder())
			{
				folder.File("de.lng", "");
				// A folder that does not exist is refused.
				Assert.False(PortalManager.SetLanguagePath(new System.Uri(Path.Combine(folder.Path, "none")).AbsoluteUri));
				Assert.True(PortalManager.SetLanguagePath(new System.Uri(folder.Path).AbsoluteUri));
				// The code matches the file ignoring case: DE finds de.lng, while fr has no file.
				Assert.True(PortalManager.SetLanguage("DE"));
				Assert.False(PortalManager.SetLanguage("fr"));
			}
		}

		[Fact]
		public void LoginFollowsEachPortalsRules()
		{
			var messages = new List<string>();
			var freedb = PortalManager.CreatePortalByName("FreeDB");
			freedb.Callback += (s, e) => messages.Add(e.Data.Type + ": " + e.Data.Message);
			Assert.True(freedb.Login(IntPtr.Zero));
			Assert.Equal(new[] { "StatusText: Connecting to FreeDB", "StatusText: Signed in to FreeDB" }, messages);
			// FreeDB has no file system, so its handle is zero.
			Assert.Equal(IntPtr.Zero, freedb.CreateFileSystem().Instance);

			var ellavo = PortalManager.CreatePortalByName("Ellavo");
			Assert.Equal("none", ellavo.GetParam(Param.ParamLoginUsername, "none"));
			ellavo.SetParam(Param.ParamLoginUsername, "me");
			Assert.Equal("me", ellavo.GetParam(Param.ParamLoginUsername, "none"));
			// Ellavo needs both username and password before login succeeds.
			Assert.False(ellavo.Login(IntPtr.Zero));
			Assert.Equal(ERROR_TYPE.LOGIN_FAILED, PortalManager.LastErrorCode);
			ellavo.SetParam(Param.ParamLoginPassword, "secret");
			Assert.True(ellavo.Login(IntPtr.Zero));

			var facebook = PortalManager.CreatePortalByName("Facebook");
			// Facebook needs a client ID and then a callback URL; each missing one has its own
			// error code.
			Assert.False(facebook.Login(IntPtr.Zero));
			Assert.Equal(ERROR_TYPE.OAUTH_DEVELOPERKEY_MISSING, PortalManager.LastErrorCode);
			facebook.SetParam(Param.ParamOAuthClientID, "app");
			Assert.False(facebook.Login(IntPtr.Zero));
			Assert.Equal(ERROR_TYPE.OAUTH_CALLBACK_URL_MISSING, PortalManager.LastErrorCode);
			facebook.SetParam(Param.ParamOAuthParamCallbackURL, "https://localhost/done");
			Assert.True(facebook.Login(IntPtr.Zero));
		}

		[Fact]
		public void FreeDbFindsADiscByItsTableOfContentsAndReadsIt()
		{
			using (var folder = new TempFolder())
			{
				Disc(folder, "rock", KnownId, "The Band / First Album", "Opening", "Guest Singer / Duet", "Closing");
				var freedb = Create<FreeDB>("FreeDB", folder);
				QueryResponse response = freedb.Query(KnownToc(freedb));
				Assert.Equal(1, response.Count);
				QueryResult result = response.getResult(0);
				Assert.Equal(KnownId, result.ID);
				// DTITLE is split at " / " into artist and album.
				Assert.Equal(new[] { "rock", "The Band", "First Album", "1999" }, new[] { result.Genre, result.Artist, result.AlbumName, result.Year });

				// Reading by the query result and by id plus genre gives the same disc.
				foreach (ReadResponse read in new[] { freedb.Read(result), freedb.Read(KnownId, "rock") })
				{
					Assert.Equal(3, read.TrackCount);
					Assert.Equal("1999", read.Year);
					Assert.Equal(new[] { "Opening", "Duet", "Closing" }, Enumerable.Range(0, 3).Select(read.getTitle));
					// A track without its own artist takes the disc's artist.
					Assert.Equal(new[] { "The Band", "Guest Singer", "The Band" }, Enumerable.Range(0, 3).Select(read.getArtist));
				}
				// The wrong genre finds nothing and sets REQUEST_FAILED.
				Assert.Equal(0, freedb.Read(KnownId, "jazz").TrackCount);
				Assert.Equal(ERROR_TYPE.REQUEST_FAILED, PortalManager.LastErrorCode);
			}
		}

		[Fact]
		public void QueryGivesAResultPerGenreAndNoneForAnUnknownDisc()
		{
			using (var folder = new TempFolder())
			{
				Disc(folder, "rock", KnownId, "The Band / First Album", "Opening");
				Disc(folder, "misc", KnownId, "The Band / First Album", "Opening");
				var freedb = Create<FreeDB>("FreeDB", folder);
				QueryResponse response = freedb.Query(KnownToc(freedb));
				// The same id under two genres gives one result each, sorted by genre.
				Assert.Equal(new[] { "misc", "rock" }, Enumerable.Range(0, response.Count).Select(i => response.getResult(i).Genre));

				Query other = freedb.CreateQuery();
				other.AddTrack(0, 15000, 150);
				// A different table of contents finds no disc, which is not an error.
				other.AddTrack(15000, 37500, 0);
				Assert.Equal(0, freedb.Query(other).Count);
				Assert.Equal(ERROR_TYPE.PORTAL_NOERROR, PortalManager.LastErrorCode);
			}
		}

		[Fact]
		public void CallbackCancelsAQueryAndClearCacheFetchesAgain()
		{
			using (var folder = new TempFolder())
			{
				Disc(folder, "rock", KnownId, "The Band / First Album", "Opening");
				var freedb = Create<FreeDB>("FreeDB", folder);
				var downloads = new List<long>();
				bool cancel = true;
				freedb.Callback += (s, e) =>
				{
					if (e.Data.Type == CallbackData.CallbackType.ProgressDownload) downloads.Add(e.Data.CurrentBytes);
					// Setting e.Result to false cancels the request.
					e.Result = !cancel;
				};
				// Cancelled at the first callback: no results and REQUEST_FAILED.
				Assert.Equal(0, freedb.Query(KnownToc(freedb)).Count);
				Assert.Equal(ERROR_TYPE.REQUEST_FAILED, PortalManager.LastErrorCode);

				cancel = false;
				downloads.Clear();
				Assert.Equal(1, freedb.Query(KnownToc(freedb)).Count);
				Assert.NotEmpty(downloads);
				int count = downloads.Count;
				Assert.Equal(1, freedb.Query(KnownToc(freedb)).Count);
				Assert.Equal(count, downloads.Count);   // answered from the cache
				freedb.ClearCache();
				Assert.Equal(1, freedb.Query(KnownToc(freedb)).Count);
				// After ClearCache the query downloads again, with as many progress calls as the
				// first time.
				Assert.Equal(2 * count, downloads.Count);
			}
		}

		[Fact]
		public void DiscogsSearchesByArtistOrTitleIgnoringCase()
		{
			using (var folder = new TempFolder())
			{
				// Tab-separated lines: id, artist, title and cover file name, empty for none.
				folder.File("discogs/releases.txt", "1\tThe Band\tFirst Album\tfront.png\n2\tThe Band\tSecond Album\t\n3\tOther Band\tFirst Steps\t\n");
				string image = folder.File("discogs/images/front.png", "png");
				var discogs = Create<Discogs>("Discogs", folder);

				Search byArtist = discogs.CreateSearch();
				byArtist.SetArtist("the BAND");
				SearchResult result = discogs.ExecuteSearch(byArtist);
				Assert.Equal(new[] { "The Band - First Album", "The Band - Second Album" }, Enumerable.Range(0, result.Count).Select(i => result[i].Title));
				// The cover name resolves into the images folder beside releases.txt.
				Assert.Equal(image, Garvenex.Pathes.UriToNativePath(result[0].CoverImageUri));
				Assert.Null(result.GetResult(1).CoverImageUri);

				Search byTitle = discogs.CreateSearch();
				// Titles also match ignoring case.
				byTitle.SetTitle("FIRST");
				result = discogs.ExecuteSearch(byTitle);
				Assert.Equal(new[] { "The Band - First Album", "Other Band - First Steps" }, Enumerable.Range(0, result.Count).Select(i => result[i].Title));
			}
		}

		[Fact]
		public void ImageManagerCopiesAnImageOnceUntilClearCache()
		{
			using (var folder = new TempFolder())
			{
				string image = folder.File("cover.png", "png");
				// The name is relative, the temp folder's own name plus images, and resolves
				// inside that temp folder as checked below.
				var images = new ImageManager(Path.GetFileName(folder.Path) + "/images");
				string local = Garvenex.Pathes.UriToNativePath(images.GetLocalTempFolderUri());
				Assert.Equal(Path.Combine(folder.Path, "images"), local.TrimEnd('/'));

				Garvenex.Uri copy = images.GetImageUri(Garvenex.Pathes.NativePathToUri(image));
				// Deleting the source shows that the next call reuses the existing copy.
				File.Delete(image);
				Assert.Equal(copy, images.GetImageUri(Garvenex.Pathes.NativePathToUri(image)));   // not fetched again
				Assert.Equal("png", File.ReadAllText(Garvenex.Pathes.UriToNativePath(copy)));
				// A remote address that cannot be fetched gives null.
				Assert.Null(images.GetImageUriString("https://img.example.org/cover.png"));
				Assert.True(File.Exists(Garvenex.Pathes.UriToNativePath(images.GetImageUri(1001, 0))));   // the shipped catalogue's

				// ClearCache empties the local copy folder.
				images.ClearCache();
				Assert.Empty(Directory.GetFiles(local));
			}
		}
	}
}
