/*
 * Wraps a native URI object from garvenex.dll. Each public constructor builds the native object
 * from nothing, an escaped string, a parent plus a relative URI, or separate components, and
 * stores the returned handle in the inherited instance field. Boolean getters turn a nonzero int
 * from the native call into true, and string getters convert the returned pointer with
 * Garvenex.String.getString. FolderURI and ParentFolderURI wrap the handle they get back in a new
 * Uri through the private constructor. Equality, hashing and serialization all go through
 * ToString, so two Uri objects match when their text matches, and a deserialized Uri is built
 * again by parsing that text.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace Garvenex
{
	/// <summary>
	/// Only the text form is written by GetObjectData, and the matching constructor below parses it
	/// again, so the native handle itself is never serialized.
	/// </summary>
	[Serializable]
	public class Uri : BaseObject, ISerializable
	{
		#region Instance Methods
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_CreateUri", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_CreateUri();
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_CreateUri2", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_CreateUri2([MarshalAs(UnmanagedType.LPWStr)] string sEscapedURI);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_CreateUri3", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_CreateUri3(IntPtr pParentURI, IntPtr pRelURI);
		/// <summary>
		/// Seven wide-string parts. The component constructor passes null for any optional part
		/// that was omitted or empty.
		/// </summary>
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_CreateUri4", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_CreateUri4([MarshalAs(UnmanagedType.LPWStr)] string sScheme, [MarshalAs(UnmanagedType.LPWStr)] string sPath, [MarshalAs(UnmanagedType.LPWStr)] string sHost, [MarshalAs(UnmanagedType.LPWStr)] string sPort, [MarshalAs(UnmanagedType.LPWStr)] string sUserInfo, [MarshalAs(UnmanagedType.LPWStr)] string sQuery, [MarshalAs(UnmanagedType.LPWStr)] string sFragment);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_toString", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_toString(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_isEmpty", CallingConvention = CallingConvention.StdCall)]
		protected static extern int GARVENEX_IURI_isEmpty(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_isRelative", CallingConvention = CallingConvention.StdCall)]
		protected static extern int GARVENEX_IURI_isRelative(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_isHierarchical", CallingConvention = CallingConvention.StdCall)]
		protected static extern int GARVENEX_IURI_isHierarchical(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_isFolder", CallingConvention = CallingConvention.StdCall)]
		protected static extern int GARVENEX_IURI_isFolder(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_hasScheme2", CallingConvention = CallingConvention.StdCall)]
		protected static extern int GARVENEX_IURI_hasScheme2(IntPtr pInstance, [MarshalAs(UnmanagedType.LPWStr)] string sScheme);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_hasScheme", CallingConvention = CallingConvention.StdCall)]
		protected static extern int GARVENEX_IURI_hasScheme(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_getScheme", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_getScheme(IntPtr pInstance);
		/// <summary>
		/// These two return nothing and are called with this object's handle; MakeRelative below
		/// keeps using the same handle afterwards.
		/// </summary>
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_makeAbsolute", CallingConvention = CallingConvention.StdCall)]
		protected static extern void GARVENEX_IURI_makeAbsolute(IntPtr pInstance, IntPtr pBaseURI);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_makeRelative", CallingConvention = CallingConvention.StdCall)]
		protected static extern void GARVENEX_IURI_makeRelative(IntPtr pInstance, IntPtr pBaseURI);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_getParentFolderURI", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_getParentFolderURI(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_getFolderURI", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_getFolderURI(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_getPath", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_getPath(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_getEscapedPath", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_getEscapedPath(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_getHost", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_getHost(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_getPort", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_getPort(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_getUserInfo", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_getUserInfo(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_hasFilename", CallingConvention = CallingConvention.StdCall)]
		protected static extern int GARVENEX_IURI_hasFilename(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_getFilename", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_getFilename(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_hasItemname", CallingConvention = CallingConvention.StdCall)]
		protected static extern int GARVENEX_IURI_hasItemname(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_getItemname", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_getItemname(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_getEscapedFilename", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_getEscapedFilename(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_hasFileExtension", CallingConvention = CallingConvention.StdCall)]
		protected static extern int GARVENEX_IURI_hasFileExtension(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_hasFileExtension2", CallingConvention = CallingConvention.StdCall)]
		protected static extern int GARVENEX_IURI_hasFileExtension2(IntPtr pInstance, [MarshalAs(UnmanagedType.LPWStr)] string sExtension);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_getFileExtension", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_getFileExtension(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_getEscapedFileExtension", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_getEscapedFileExtension(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_getFragment", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_getFragment(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_getEscapedFragment", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_getEscapedFragment(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_hasParentFolder", CallingConvention = CallingConvention.StdCall)]
		protected static extern int GARVENEX_IURI_hasParentFolder(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_hasQuery", CallingConvention = CallingConvention.StdCall)]
		protected static extern int GARVENEX_IURI_hasQuery(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_getQuery", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_getQuery(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_getEscapedQuery", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_getEscapedQuery(IntPtr pInstance);
		/// <summary>
		/// getQueryNames returns an enumerator handle, and getNextQueryName is called on that
		/// handle for each further name; QueryNames and GetNextQueryName tie the two together.
		/// </summary>
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_getQueryNames", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_getQueryNames(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_getNextQueryName", CallingConvention = CallingConvention.StdCall)]		
		protected static extern IntPtr GARVENEX_IURI_getNextQueryName(IntPtr pEnumInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_getQueryParam", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr GARVENEX_IURI_getQueryParam(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_isRoot", CallingConvention = CallingConvention.StdCall)]
		protected static extern int GARVENEX_IURI_isRoot(IntPtr pInstance);
		[DllImport("garvenex.dll", EntryPoint="GARVENEX_IURI_isRootFolder", CallingConvention = CallingConvention.StdCall)]
		protected static extern int GARVENEX_IURI_isRootFolder(IntPtr pInstance);
		#endregion

		#region Serialization
		/// <summary>
		/// Stores the text under the key "uri", which the deserializing constructor reads back. A
		/// Uri with a zero handle is written as "" because ToString returns that.
		/// </summary>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("uri", this.ToString());
		}

		#endregion

		#region Constructors
		/// <summary>
		/// Wraps a handle the native library has already returned, without checking it for zero.
		/// FolderURI and ParentFolderURI use this.
		/// </summary>
		private Uri(IntPtr _instance) : base(_instance)
		{
			// Every constructor sets this flag before or along with assigning the handle.
			IgnoreDefaultDestructorWarnings = true;
		}

		/// <summary>
		/// The base class first gets a zero handle, and the real one is assigned after the stored
		/// text is parsed. The key read here must stay the same as the one written in
		/// GetObjectData.
		/// </summary>
		public Uri(SerializationInfo info, StreamingContext ctx) : base(IntPtr.Zero)
		{
			IgnoreDefaultDestructorWarnings = true;
			string uri = info.GetString("uri");

			// Parses the text the same way as the string constructor does.
			instance = GARVENEX_IURI_CreateUri2(uri);
		}

		public Uri() : base(IntPtr.Zero)
		{
			IgnoreDefaultDestructorWarnings = true;
			instance = GARVENEX_IURI_CreateUri();
		}

		/// <summary>
		/// The argument is handed to the native parser unchanged and is treated as escaped text.
		/// </summary>
		public Uri(string sEscapedPath) : base(IntPtr.Zero)
		{
			IgnoreDefaultDestructorWarnings = true;
			instance = GARVENEX_IURI_CreateUri2(sEscapedPath);
		}

		/// <summary>
		/// Both arguments must be non-null, because Instance is read from each before the native
		/// call. A null argument throws NullReferenceException.
		/// </summary>
		public Uri(Uri parentURI, Uri relativeUri) : base(IntPtr.Zero)
		{
			IgnoreDefaultDestructorWarnings = true;
			instance = GARVENEX_IURI_CreateUri3(parentURI.Instance, relativeUri.Instance);
		}

		/// <summary>
		/// Only scheme and path are passed as given. Example: new Uri("http", "/a", "", "80")
		/// reaches the native call with host null, port "80", and user info, query and fragment
		/// null.
		/// </summary>
		public Uri(string sScheme, string sPath, string _sHost = null, string _sPort = null, string _sUserInfo = null,	string _sQuery = null, string _sFragment = null) : base(IntPtr.Zero)
		{
			IgnoreDefaultDestructorWarnings = true;
			string sHost = null;
			string sPort = null;
			string sUserInfo = null;
			string sQuery = null;
			string sFragment = null;

			// Empty strings are turned into null, so the native call sees an omitted part and an
			// empty part the same way.
			if (_sHost != null && _sHost.Length > 0)
			{
				sHost = _sHost;
			}
            if (_sPort != null && _sPort.Length > 0)
            {
				sPort = _sPort;
            }
            if (_sUserInfo != null && _sUserInfo.Length > 0)
            {
				sUserInfo = _sUserInfo;
            }
            if (_sQuery != null && _sQuery.Length > 0)
            {
				sQuery = _sQuery;
            }
            if (_sFragment != null && _sFragment.Length > 0)
            {
				sFragment = _sFragment;
            }
			instance = GARVENEX_IURI_CreateUri4(sScheme, sPath, sHost, sPort, sUserInfo, sQuery, sFragment);
        }

        #endregion

        #region Properties
        /// <summary>
        /// Returns "" without a native call when there is no handle, so Equals, GetHashCode and
        /// serialization still work on such an object.
        /// </summary>
        public override string ToString()
		{
			if (Instance == IntPtr.Zero)
				return "";
			return Garvenex.String.getString(GARVENEX_IURI_toString(Instance));
		}

		/// <summary>
		/// Unlike ToString and IsEmpty, this and the other getters pass Instance to the native call
		/// without checking it for zero.
		/// </summary>
		public string Scheme
        {
			get
			{
				return Garvenex.String.getString(GARVENEX_IURI_getScheme(Instance));
			}
        }

		public bool IsFolder
		{
			get
			{
				return GARVENEX_IURI_isFolder(Instance) != 0;
			}
		}

		/// <summary>
		/// Each read creates a new wrapper. Two reads give distinct objects that still compare
		/// equal through their text.
		/// </summary>
		public Uri FolderURI
		{
			get
			{
				return new Uri(GARVENEX_IURI_getFolderURI(Instance));
			}
		}

		public string Path
        {
			get
			{
				return Garvenex.String.getString(GARVENEX_IURI_getPath(Instance));
			}
        }

		public string Host
        {
			get
			{
				return Garvenex.String.getString(GARVENEX_IURI_getHost(Instance));
			}
        }

		public string Port
        {
			get
			{
				return Garvenex.String.getString(GARVENEX_IURI_getPort(Instance));
			}
        }

		public string UserInfo
        {
			get
			{
				return Garvenex.String.getString(GARVENEX_IURI_getUserInfo(Instance));
			}
        }

		/// <summary>
		/// A separate native call from Path; that one returns the plain path, this one the escaped
		/// path.
		/// </summary>
		public string EscapedPath
        {
			get
			{
				return Garvenex.String.getString(GARVENEX_IURI_getEscapedPath(Instance));
			}
        }

		public bool HasFilename
        {
			get
			{
				return (GARVENEX_IURI_hasFilename(Instance) != 0);
			}
        }

		public bool HasItemname
		{
			get
			{
				return (GARVENEX_IURI_hasItemname(Instance) != 0);
			}
		}

		public string EscapedFilename
        {
			get
			{
				return Garvenex.String.getString(GARVENEX_IURI_getEscapedFilename(Instance));
			}
        }

		public bool HasFileExtension
        {
			get
			{
				return (GARVENEX_IURI_hasFileExtension(Instance) != 0);
			}
        }

		public string FileExtension
        {
			get
			{
				return Garvenex.String.getString(GARVENEX_IURI_getFileExtension(Instance));
			}
        }

		public string Filename
        {
			get
			{
				return Garvenex.String.getString(GARVENEX_IURI_getFilename(Instance));
			}
        }

		public string Itemname
		{
			get
			{
				return Garvenex.String.getString(GARVENEX_IURI_getItemname(Instance));
			}
		}

		/// <summary>
		/// Wraps the returned handle with the same lack of a zero check as FolderURI.
		/// </summary>
		public Uri ParentFolderURI
        {
			get
			{
				return new Uri(GARVENEX_IURI_getParentFolderURI(Instance));
			}
        }

		public string Fragment
        {
			get
			{
				return Garvenex.String.getString(GARVENEX_IURI_getFragment(Instance));
			}
        }

		public string EscapedFragment
        {
			get
			{
				return Garvenex.String.getString(GARVENEX_IURI_getEscapedFragment(Instance));
			}
        }
		#endregion

		#region Operators
		/// <summary>
		/// Uses the ordinal, case-sensitive string comparison on the two ToString results. Two
		/// wrappers with different handles but the same text are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			// Subclasses of Uri also pass this check, and their own ToString is what gets
			// compared.
			if (!(obj is Uri))
				return false;
			return obj.ToString().Equals(ToString());
		}

		/// <summary>
		/// Hashes the same text that Equals compares, so equal objects hash equally. Each call asks
		/// the native object for its string again.
		/// </summary>
		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

		/// <summary>
		/// A zero handle counts as empty without calling into the native library.
		/// </summary>
		public bool IsEmpty
        {
			get
			{
				if (Instance == IntPtr.Zero)
					return true;
				return GARVENEX_IURI_isEmpty(Instance) != 0;
			}
        }

		public bool IsRelative
        {
			get
			{
				return (GARVENEX_IURI_isRelative(Instance) != 0);
			}
        }

		public bool HasParentFolder
        {
			get
			{
				return (GARVENEX_IURI_hasParentFolder(Instance) != 0);
			}
        }

		public bool HasQuery
        {
			get
			{
				return (GARVENEX_IURI_hasQuery(Instance) != 0);
			}
        }

		public string Query
        {
			get
			{
				return Garvenex.String.getString(GARVENEX_IURI_getQuery(Instance));
			}
        }

		public string EscapedQuery
        {
			get
			{
				return Garvenex.String.getString(GARVENEX_IURI_getEscapedQuery(Instance));
			}
        }

		/// <summary>
		/// Returns null when the native call gives no enumerator. Otherwise the enumerator handle
		/// is paired with GetNextQueryName as the callback that fetches each name.
		/// </summary>
		public TypedEnum<string> QueryNames
        {
			get
			{
				IntPtr pEnumInstance = GARVENEX_IURI_getQueryNames(instance);
				if (pEnumInstance == IntPtr.Zero)
					return null;
				else
				{
					return new TypedEnum<string>(pEnumInstance, GetNextQueryName);
				}
			}
        }

		/// <summary>
		/// Returns null both for a zero enumerator handle and when the native call yields no name
		/// pointer. The matching ValueStore callback returns string.Empty in those cases instead.
		/// </summary>
		private static string GetNextQueryName(IntPtr queryNamesEnum)
        {
			if (queryNamesEnum == IntPtr.Zero)
				return null;
			IntPtr pName = GARVENEX_IURI_getNextQueryName(queryNamesEnum);
			if (pName == IntPtr.Zero)
				return null;
			else
			{
				return Garvenex.String.getString(pName);
			}
		}

		public bool IsRootFolder
		{
			get
			{
				return (GARVENEX_IURI_isRootFolder(Instance) != 0);
			}
		}

		public bool IsRoot
		{
			get
			{
				return (GARVENEX_IURI_isRoot(Instance) != 0);
			}
		}
		#endregion

		#region public methods
		/// <summary>
		/// baseUri must be non-null because its Instance is read. The call changes nothing on the
		/// managed side: the same handle stays in instance.
		/// </summary>
		public void MakeRelative(Uri baseUri)
        {
			GARVENEX_IURI_makeRelative(instance, baseUri.Instance);
        }
        #endregion
    }
}
