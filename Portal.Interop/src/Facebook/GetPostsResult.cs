/*
 * Wraps a native posts result so callers can count the posts it holds, wrap each one as a Post by
 * index, and ask the native side for the next page.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.Facebook
{
    public class GetPostsResult : Garvenex.BaseObject
    {
        public GetPostsResult(IntPtr _Instance)
            : base(_Instance)
        {
        }

        [DllImport(GlobalDefines.DllName)]
        protected static extern int PORTAL_Facebook_GetPostsResult_fetchNextPage(IntPtr instance);

        public void FetchNextPage()
        {
            // The int returned by the native call is discarded, so this method reports nothing
            // about success.
            PORTAL_Facebook_GetPostsResult_fetchNextPage(Instance);
        }

        [DllImport(GlobalDefines.DllName)]
        protected static extern int PORTAL_Facebook_GetPostsResult_getPostCount(IntPtr instance);

        public int GetPostCount()
        {
            return PORTAL_Facebook_GetPostsResult_getPostCount(Instance);
        }


        [DllImport(GlobalDefines.DllName)]
        protected static extern IntPtr PORTAL_Facebook_GetPostsResult_getPost(IntPtr instance, int index);

        public Post GetPost(int index)
        {
            // The index goes to the native side unchecked, and the returned handle is wrapped even
            // if it is zero.
            return new Post(PORTAL_Facebook_GetPostsResult_getPost(Instance, index));
        }
    }
}
