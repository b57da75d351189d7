/*
 * Views a generic post as a Facebook post and reads extra fields from portal.dll: name, picture,
 * link, caption, description, icon and type. It can be built over an existing Post, taking over
 * that post's handle, or from a raw pointer. IsFacebookPost asks the native side whether a given
 * handle is one. Each property is a fresh native call, and its pointer goes to
 * Utils.getStringFromIntPtr without a check.
 */
using System;
using System.Runtime.InteropServices;
using Portal.Classes;

namespace Portal.Facebook
{
    public class Post : global::Portal.Post
    {
        #region P/Invoke
        [DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern int PORTAL_Facebook_FacebookPost_IsFacebookPost(IntPtr instance);

        [DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_Facebook_FacebookPost_GetPictureURI(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_Facebook_FacebookPost_GetLinkURI(IntPtr instance);

        [DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_Facebook_FacebookPost_GetCaption(IntPtr instance);

        [DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_Facebook_FacebookPost_GetName(IntPtr instance);

        [DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_Facebook_FacebookPost_GetDescription(IntPtr instance);

        [DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_Facebook_FacebookPost_GetIconURI(IntPtr instance);

        [DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_Facebook_FacebookPost_GetType(IntPtr instance);

        #endregion

        #region Constructor
        /// <summary>
        /// Shares the given post's handle and clears that post's OwnsInstance, so only the new
        /// wrapper keeps the flag. The old object still points at the same native data.
        /// </summary>
        public Post(global::Portal.Post post) : base(post.Instance)
        {
            post.OwnsInstance = false;
        }
        public Post(IntPtr _Instance) : base(_Instance)
        {}
        #endregion

        #region static method interface
        /// <summary>
        /// Takes the Facebook Post type, so a plain Post must be wrapped first, as in
        /// IsFacebookPost(new Post(basePost)), which also clears basePost's flag. Only
        /// Types.PORTAL_TRUE yields true.
        /// </summary>
        public static bool IsFacebookPost(Post post)
        {
            return (PORTAL_Facebook_FacebookPost_IsFacebookPost(post.Instance) == Types.PORTAL_TRUE);
        } 
        #endregion

        #region Properties
        public string Name
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Facebook_FacebookPost_GetName(Instance)); }
        }

        public string PictureURI
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Facebook_FacebookPost_GetPictureURI(Instance)); }
        }

        public string LinkURI
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Facebook_FacebookPost_GetLinkURI(Instance)); }
        }

        public string Caption
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Facebook_FacebookPost_GetCaption(Instance)); }
        }

        public string Description
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Facebook_FacebookPost_GetDescription(Instance)); }
        }

        public string IconURI
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Facebook_FacebookPost_GetIconURI(Instance)); }
        }

        /// <summary>
        /// Returns the native post type as text, not as an enum.
        /// </summary>
        public string TypePost
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Facebook_FacebookPost_GetType(Instance)); }
        }

        #endregion
    }
}
