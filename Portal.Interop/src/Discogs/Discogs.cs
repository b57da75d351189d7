/*
 * Wraps native Discogs services: an image manager and a search flow. The image manager returns URI
 * strings for a release image, or for an online image address, and also its local temp folder. A
 * search is made by Discogs.CreateSearch, filled with SetTitle and SetArtist, then passed to
 * ExecuteSearch. That returns a SearchResult whose items are read by index. A null native pointer
 * becomes a null result throughout, not an empty wrapper.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.Discogs
{
	public class ImageManager : Garvenex.BaseObject
	{
		#region Constructor
		/// <summary>
		/// The base is built with a zero handle. The native manager is created afterwards and its
		/// pointer is stored directly in the instance field. tempSubFolderName goes to portal.dll
		/// as a wide string.
		/// </summary>
		public ImageManager(String tempSubFolderName) : base(System.IntPtr.Zero)
		{
			instance = PORTAL_Discogs_ImageManager_create(tempSubFolderName);
		}
		#endregion
	
		#region P/Invoke

		[DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr PORTAL_Discogs_ImageManager_create([MarshalAs(UnmanagedType.LPWStr)] string sTempSubFolderName);
		
		[DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr PORTAL_Discogs_ImageManager_getLocalTempFolderUri(IntPtr instance);
		
		[DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr PORTAL_Discogs_ImageManager_getImage( IntPtr instance, int nReleaseId, int nIndex );

		[DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr PORTAL_Discogs_ImageManager_getImage1(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sOnlineImageUri);
		
		[DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern int PORTAL_Discogs_ImageManager_clearCache(IntPtr instance);

		#endregion

        #region Interface
		public string GetLocalTempFolderUriString()
		{
			IntPtr uriPtr = PORTAL_Discogs_ImageManager_getLocalTempFolderUri(instance);

			return (uriPtr == System.IntPtr.Zero) ? null : Utils.getStringFromIntPtr(uriPtr);
		}

		/// <summary>
		/// Keeps null when the native call gives no folder; otherwise it wraps the string in a
		/// Garvenex.Uri.
		/// </summary>
		public Garvenex.Uri GetLocalTempFolderUri()
		{
			string localTempFolderUri = GetLocalTempFolderUriString();
			return (localTempFolderUri != null) ? new Garvenex.Uri(localTempFolderUri) : null;
		}

		public string GetImageUriString(int releaseId, int index)
		{
			IntPtr uriPtr = PORTAL_Discogs_ImageManager_getImage( instance, releaseId, index );

			return (uriPtr == System.IntPtr.Zero) ? null : Utils.getStringFromIntPtr(uriPtr);
		}

		/// <summary>
		/// Same rule as the string form: a zero native pointer gives null, and any other result is
		/// wrapped in a Garvenex.Uri.
		/// </summary>
		public Garvenex.Uri GetImageUri(int releaseId, int index)
		{
			string imageUri = GetImageUriString(releaseId, index);
			return (imageUri != null) ? new Garvenex.Uri(imageUri) : null;
		}

		public string GetImageUriString(string sOnlineImageUri)
		{
			IntPtr uriPtr = PORTAL_Discogs_ImageManager_getImage1(instance, sOnlineImageUri);

			return (uriPtr == System.IntPtr.Zero) ? null : Utils.getStringFromIntPtr(uriPtr);
		}

		/// <summary>
		/// Null or empty input returns null without a native call. Otherwise the URI's string form
		/// is looked up through the string overload.
		/// </summary>
		public Garvenex.Uri GetImageUri(Garvenex.Uri onlineImageUri)
		{
			if (onlineImageUri == null || onlineImageUri.IsEmpty)
				return null;

			string imageUri = GetImageUriString(onlineImageUri.ToString());
			return (imageUri != null) ? new Garvenex.Uri(imageUri) : null;
		}

		public void ClearCache()
		{
			// The native int result is discarded, so a failed clear is not reported.
			PORTAL_Discogs_ImageManager_clearCache(instance);
		}
		#endregion
	}

	public class SearchResultItem : Garvenex.BaseObject
	{
		#region Constructor
		public SearchResultItem(IntPtr instance)  : base(instance) {}
		#endregion

		#region P/Invoke
		[DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
		protected static extern IntPtr PORTAL_Discogs_SearchResultItem_getTitle(IntPtr instance);
		[DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
		protected static extern IntPtr PORTAL_Discogs_SearchResultItem_getImageUrl(IntPtr instance);

		#endregion

		#region Properties
		public string Title
		{
			get { return Utils.getStringFromIntPtr(PORTAL_Discogs_SearchResultItem_getTitle(instance)); }
		}

		/// <summary>
		/// Returns null when no image URL pointer comes back, unlike Title, which passes its
		/// pointer on without a check.
		/// </summary>
		public string CoverImage
		{
			get
			{
				IntPtr nativeString = PORTAL_Discogs_SearchResultItem_getImageUrl(instance);
				if (nativeString == System.IntPtr.Zero)
					return null;
				return Utils.getStringFromIntPtr(nativeString);
			}
		}

		public Garvenex.Uri CoverImageUri
		{
			get
			{
				string uriString = CoverImage;
				// Both null and an empty string count as no cover, so "" yields null rather than
				// an empty Uri.
				if ( uriString == null || uriString.Length < 1 )
					return null;

				return new Garvenex.Uri(uriString);
			}
		}
		#endregion

    }

	public class SearchResult : Garvenex.BaseObject
	{
		#region Constructor
		public SearchResult(IntPtr instance) : base(instance)
		{}
		#endregion

		#region P/Invoke
		[DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
		protected static extern int PORTAL_Discogs_SearchResult_getItemCount(IntPtr instance);
		[DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
		protected static extern IntPtr PORTAL_Discogs_SearchResult_getItemAt(IntPtr instance, int nIndex);
		#endregion

		#region Properties
		public int Count
		{
			get { return PORTAL_Discogs_SearchResult_getItemCount( instance ); }
		}

		/// <summary>
		/// Index access over the native items. result[0] is the same as GetResult(0).
		/// </summary>
		public SearchResultItem this[int i]
		{
			get {
				return GetResult(i);
			}
		}
		
		public SearchResultItem GetResult(int nIndex)
		{
			IntPtr itemPtr = PORTAL_Discogs_SearchResult_getItemAt(instance, nIndex);
			// Each call builds a new SearchResultItem over the returned pointer. No range check is
			// made on nIndex, and a zero pointer gives null.
			return (itemPtr == System.IntPtr.Zero ) ? null : new SearchResultItem( itemPtr );
		}
		#endregion
	}

	public class Discogs : Portal
	{
		#region Constructor
		public Discogs(IntPtr _Instance) : base(_Instance){}
		#endregion
		#region P/Invoke
		[DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr PORTAL_Discogs_createSearch(IntPtr instance);
		[DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr PORTAL_Discogs_executeSearch(IntPtr instance, IntPtr search);
		#endregion

		#region Interface
		public Search CreateSearch()
		{
			IntPtr ptr = PORTAL_Discogs_createSearch(instance);
			// A zero pointer from native code gives null instead of a Search over no handle.
			return (ptr != System.IntPtr.Zero) ? new Search( ptr ) : null;
		}

		public SearchResult ExecuteSearch(Search searchRequest)
		{
			// searchRequest must be non-null, because its Instance is read directly.
			IntPtr searchResultPtr = PORTAL_Discogs_executeSearch(instance, searchRequest.Instance );

			return (searchResultPtr != System.IntPtr.Zero) ? new SearchResult(searchResultPtr) : null;
		}
		#endregion
	}

	public class Search : Garvenex.BaseObject
	{
		#region Constructor
            public Search(IntPtr instance) : base(instance){}
		#endregion

		#region P/Invoke
		[DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern int PORTAL_Discogs_Search_setTitle(IntPtr instance,  [MarshalAs(UnmanagedType.LPWStr)] string sTitle);
		[DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern int PORTAL_Discogs_Search_setArtist(IntPtr instance,  [MarshalAs(UnmanagedType.LPWStr)] string sArtist);

		#endregion

		#region Interface
		public void SetTitle(string title)
		{
			// The native int result of the setter is discarded. SetArtist below does the same.
			PORTAL_Discogs_Search_setTitle(this.instance, title);
		}
		public void SetArtist(string artist)
		{
			PORTAL_Discogs_Search_setArtist(instance, artist);
		}
		#endregion
	}
}
