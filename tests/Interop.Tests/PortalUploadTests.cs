/*
 * Exercises the portal layer through PortalManager. Each test creates a portal by name, signs it
 * in with SignedIn, then creates albums or uploads files written into a TempFolder. It then reads
 * back albums, posts, file-system entries or progress callbacks. Files reach the portals as file
 * URIs built by Uri, so every path first goes through Garvenex.Pathes. A failure shows either as a
 * thrown exception named PortalException or as a null or false result, and
 * PortalManager.LastErrorCode is read afterwards for the error kind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Portal;
using Xunit;
using static Portal.Types;
using Dailymotion = Portal.Dailymotion.Dailymotion;
using Ellavo = Portal.Ellavo.Ellavo;
using Facebook = Portal.Facebook.Facebook;
using Picasa = Portal.Picasa.Picasa;
using Youtube = Portal.Youtube.Youtube;

namespace Interop.Tests
{
	public class PortalUploadTests
	{
		// A portal signed in the way its kind needs (OAuth client and callback, or user name and password).
		static T SignedIn<T>(string name) where T : global::Portal.Portal
		{
			// The cast throws InvalidCastException if the name yields a portal of another type, so
			// T must match the name.
			var portal = (T)PortalManager.CreatePortalByName(name);
			// All four parameters are set on every portal whatever its kind, so one helper serves
			// every portal used below.
			portal.SetParam(Param.ParamOAuthClientID, "app");
			portal.SetParam(Param.ParamOAuthParamCallbackURL, "https://localhost/done");
			portal.SetParam(Param.ParamLoginUsername, "me");
			portal.SetParam(Param.ParamLoginPassword, "secret");
			// Login is given a zero window handle, and the assert stops the test here rather than
			// letting a later call fail with LOGIN_FAILED.
			Assert.True(portal.Login(IntPtr.Zero));
			return portal;
		}

		/// <summary>
		/// Returns the string form of a native path's file URI, which the upload methods take.
		/// Dailymotion and Youtube get a Garvenex.Uri built back from this string.
		/// </summary>
		static string Uri(string path) => Garvenex.Pathes.NativePathToUri(path).ToString();

		static void FailsWith(ERROR_TYPE error, Action call)
		{
			// ThrowsAny accepts any exception, and the name check then requires exactly
			// PortalException without the test referencing that class.
			Assert.Equal("PortalException", Assert.ThrowsAny<Exception>(call).GetType().Name);
			// The code is read after the throw, so the failing call must set it before throwing.
			Assert.Equal(error, PortalManager.LastErrorCode);
		}

		[Fact]
		public void FacebookListsAlbumsInOrderAndUploadsIntoOne()
		{
			using (var folder = new TempFolder())
			{
				var facebook = SignedIn<Facebook>("Facebook");
				// One second of slack on each side lets the creation time be compared with the
				// wall clock despite rounding, and ToUniversalTime covers a value of local kind.
				DateTime before = DateTime.UtcNow.AddSeconds(-1);
				var holidays = facebook.CreateAlbum("Holidays");
				var family = facebook.CreateAlbum("Family", "me");
				Assert.InRange(holidays.CreatedTime.ToUniversalTime(), before, DateTime.UtcNow.AddSeconds(1));

				// The photo's Name comes from the file name and not from the message, as the next
				// assert shows.
				var photo = facebook.UploadPhoto(Uri(folder.File("beach.jpg", "jpeg")), "At the beach", family.Id);
				Assert.Equal("beach.jpg", photo.Name);
				// Photo ids and album ids are distinct.
				Assert.NotEqual(photo.Id, family.Id);

				var names = new List<string>();
				foreach (global::Portal.Album album in facebook.GetAlbumList()) names.Add(album.Name);
				// Albums list in creation order, Holidays then Family, and a fresh list gives
				// Family at index 1.
				Assert.Equal(new[] { "Holidays", "Family" }, names);
				var list = facebook.GetAlbumList();
				Assert.Equal(family.Id, list.GetAlbum(1).Id);
				// The upload into Family may only move its modified time forward, so the listed
				// time is at least the one CreateAlbum returned.
				Assert.True(list.GetAlbum(1).ModifiedTime >= family.ModifiedTime);
				// An argument that matches no albums gives an empty list, not an exception.
				Assert.Equal(0, facebook.GetAlbumList("12345").Count);
			}
		}

		[Fact]
		public void AnUploadIsAPostWithItsMessage()
		{
			using (var folder = new TempFolder())
			{
				var facebook = SignedIn<Facebook>("Facebook");
				var album = facebook.CreateAlbum("Holidays");
				var photo = facebook.UploadPhoto(Uri(folder.File("beach.jpg", "jpeg")), "At the beach", album.Id);

				// Index 0 holds the newest post, the one this upload produced.
				var post = facebook.GetPosts().GetPost(0);
				Assert.True(global::Portal.Facebook.Post.IsFacebookPost(post));
				Assert.Equal(new[] { "At the beach", "photo", "Holidays", "beach.jpg", "facebook://me/Holidays/beach.jpg" },
					new[] { post.Message, post.TypePost, post.Name, post.Caption, post.PictureURI });
				// A post id is the photo id prefixed with me_.
				Assert.Equal("me_" + photo.Id, post.Id);
				Assert.Equal(photo.CreatedTime, post.CreationTime);
			}
		}

		[Fact]
		public void PostsComeNewestFirstInPagesOf25()
		{
			using (var folder = new TempFolder())
			{
				var facebook = SignedIn<Facebook>("Facebook");
				string file = Uri(folder.File("a.jpg", "jpeg"));
				// A null album id uploads into a default album, which the next line shows is named
				// Timeline Photos and listed first.
				for (int i = 1; i <= 26; i++) facebook.UploadPhoto(file, "photo " + i, null);
				Assert.Equal("Timeline Photos", facebook.GetAlbumList().GetAlbum(0).Name);

				var posts = facebook.GetPosts();
				// Posts come in pages of 25, so 26 uploads give 25 posts on the first page, with
				// the newest (photo 26) at index 0.
				Assert.Equal(25, posts.GetPostCount());
				Assert.Equal("photo 26", posts.GetPost(0).Message);
				// FetchNextPage appends: the count becomes 26, and the oldest post, photo 1, sits
				// at index 25.
				posts.FetchNextPage();
				Assert.Equal(26, posts.GetPostCount());
				Assert.Equal("photo 1", posts.GetPost(25).Message);
				// A fetch past the end adds nothing and does not throw.
				posts.FetchNextPage();
				Assert.Equal(26, posts.GetPostCount());
			}
		}

		[Fact]
		public void CallsBeforeLoginOrOfAMissingFileFail()
		{
			using (var folder = new TempFolder())
			{
				string file = Uri(folder.File("a.jpg", "jpeg")), missing = Uri(Path.Combine(folder.Path, "none.jpg"));
				var facebook = (Facebook)PortalManager.CreatePortalByName("Facebook");
				// Before Login, album creation and upload throw with LOGIN_FAILED, while GetPosts
				// quietly returns no posts.
				FailsWith(ERROR_TYPE.LOGIN_FAILED, () => facebook.CreateAlbum("Holidays"));
				FailsWith(ERROR_TYPE.LOGIN_FAILED, () => facebook.UploadPhoto(file, "", null));
				Assert.Equal(0, facebook.GetPosts().GetPostCount());
				// Without Login, Picasa signals failure with an album whose Id is null and
				// Dailymotion by returning false, neither of them by an exception.
				Assert.Null(((Picasa)PortalManager.CreatePortalByName("Picasa")).CreateAlbum("Holidays", "").Id);
				Assert.False(((Dailymotion)PortalManager.CreatePortalByName("Dailymotion")).uploadVideo(new Garvenex.Uri(file), "", ""));
				// The code is read right after the Dailymotion call, so it reflects that call.
				Assert.Equal(ERROR_TYPE.LOGIN_FAILED, PortalManager.LastErrorCode);

				facebook = SignedIn<Facebook>("Facebook");
				// Once signed in, a missing file or an unknown album id gives REQUEST_FAILED
				// instead of LOGIN_FAILED.
				FailsWith(ERROR_TYPE.REQUEST_FAILED, () => facebook.UploadPhoto(missing, "", null));
				FailsWith(ERROR_TYPE.REQUEST_FAILED, () => facebook.UploadPhoto(file, "", "no-such-album"));
				FailsWith(ERROR_TYPE.REQUEST_FAILED, () => SignedIn<Ellavo>("Ellavo").UploadPhoto(missing));
				// Youtube returns null for a missing file instead of throwing.
				Assert.Null(SignedIn<Youtube>("Youtube").uploadVideo(new Garvenex.Uri(missing), "", "", new List<string>()));
				// Failed uploads leave no post behind.
				Assert.Equal(0, facebook.GetPosts().GetPostCount());
			}
		}

		[Fact]
		public void PicasaUploadsIntoAnAlbumByTitle()
		{
			using (var folder = new TempFolder())
			{
				var picasa = SignedIn<Picasa>("Picasa");
				var album = picasa.CreateAlbum("Holidays", "Summer 2024");
				string file = Uri(folder.File("beach.jpg", "jpeg"));
				// A given title names the photo instead of the file name, and a second photo with
				// the same title gets the suffix (2).
				Assert.Equal("Beach", picasa.UploadPhoto(file, "Beach", "the first day", album.Id).Name);
				Assert.Equal("Beach (2)", picasa.UploadPhoto(file, "Beach", "", album.Id).Name);
				// An empty title falls back to the file name, and a null album id puts the photo
				// into a default album that lists after Holidays as Drop Box.
				Assert.Equal("beach.jpg", picasa.UploadPhoto(file, "", "", null).Name);
				// The lazy Select calls GetAlbumList anew for each index when Assert.Equal
				// enumerates it.
				Assert.Equal(new[] { "Holidays", "Drop Box" }, Enumerable.Range(0, 2).Select(i => picasa.GetAlbumList().GetAlbum(i).Name));
			}
		}

		[Fact]
		public void VideosUploadWithProgressAndACallbackCancels()
		{
			using (var folder = new TempFolder())
			{
				// A 3000-byte file, for which the upload reports progress more than once.
				var file = new Garvenex.Uri(Uri(folder.File("clip.mp4", new string('v', 3000))));
				var youtube = SignedIn<Youtube>("Youtube");
				var progress = new List<long>();
				// Only ProgressUpload callbacks are recorded, each with the bytes sent so far.
				youtube.Callback += (s, e) => { if (e.Data.Type == CallbackData.CallbackType.ProgressUpload) progress.Add(e.Data.CurrentBytes); };
				Assert.NotNull(youtube.uploadVideo(file, "Clip", "a clip", new List<string> { "holidays", "beach" }));
				Assert.True(progress.Count > 1);
				// Progress must rise strictly (sorted and without duplicates it equals itself) and
				// end at the whole file, 3000.
				Assert.Equal(progress.OrderBy(n => n).Distinct(), progress);
				Assert.Equal(3000, progress.Last());

				var dailymotion = SignedIn<Dailymotion>("Dailymotion");
				long total = 0;
				bool cancel = true;
				// The handler records the total size and sets Result to the opposite of cancel. A
				// false Result makes Dailymotion abort, so the upload returns false with
				// REQUEST_FAILED.
				dailymotion.Callback += (s, e) => { total = e.Data.TotalBytes; e.Result = !cancel; };
				Assert.False(dailymotion.uploadVideo(file, "Clip", "a clip"));
				Assert.Equal(ERROR_TYPE.REQUEST_FAILED, PortalManager.LastErrorCode);
				Assert.Equal(3000, total);
				// The same handler stays attached, and with cancel now false it lets the second
				// upload finish.
				cancel = false;
				Assert.True(dailymotion.uploadVideo(file, "Clip", "a clip"));
			}
		}

		[Fact]
		public void EllavoAnswersWithTheStoredItem()
		{
			using (var folder = new TempFolder())
			{
				// The file name has a space, and the content is five bytes.
				var response = SignedIn<Ellavo>("Ellavo").UploadPhoto(Uri(folder.File("my photo.png", "12345")));
				Assert.Equal(200, response.GetStatusCode());
				// The body is key: value lines, with size 5 taken from the content and the file
				// name unescaped.
				Assert.Equal("item: 1\nname: my photo.png\nsize: 5\n", response.GetResponseAsString());
			}
		}

		[Fact]
		public void APhotoIsCopiedOutOfTheFacebookFileSystem()
		{
			using (var folder = new TempFolder())
			{
				var facebook = SignedIn<Facebook>("Facebook");
				// 2000 bytes cycling 0 to 255, so the copy check covers every byte value and not
				// only text.
				var bytes = Enumerable.Range(0, 2000).Select(i => (byte)i).ToArray();
				string file = Path.Combine(folder.Path, "sun set.jpg");
				File.WriteAllBytes(file, bytes);
				facebook.UploadPhoto(Uri(file), "", facebook.CreateAlbum("Summer & Sea").Id);
				// Deleting the source shows that the later copy reads what the portal stored, not
				// the file on disk.
				File.Delete(file);

				var fs = facebook.CreateFileSystem();
				var roots = fs.CreateRootURIEnum();
				Assert.Equal("facebook://me/", fs.GetNext(roots).ToString());
				Assert.Null(fs.GetNext(roots));
				var albums = fs.CreateFolderContentsCursor(new Garvenex.Uri("facebook://me/"));
				Assert.True(albums.Next());
				// Albums are folders named by their unescaped title. Photo URIs escape spaces as
				// %20 but leave & as it is.
				Assert.Equal("Summer & Sea", albums.GetName());
				Assert.True(albums.IsFolder());
				var photos = albums.CreateSubFolderCursor();
				Assert.True(photos.Next());
				Assert.Equal("facebook://me/Summer%20&%20Sea/sun%20set.jpg", photos.GetURI().ToString());
				Assert.False(photos.Next());

				string copy = Path.Combine(folder.Path, "copy.jpg");
				// CopyFile takes the escaped URI and writes the bytes to a native file URI.
				fs.CopyFile(new Garvenex.Uri("facebook://me/Summer%20&%20Sea/sun%20set.jpg"), Garvenex.Pathes.NativePathToUri(copy));
				Assert.Equal(bytes, File.ReadAllBytes(copy));
			}
		}
	}
}
