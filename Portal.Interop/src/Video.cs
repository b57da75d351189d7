/*
 * Wraps a native video handle, as returned by Youtube.uploadVideo, with no members of its own.
 */
using System;

namespace Portal
{
    public class Video : Garvenex.BaseObject
    {
		public Video(IntPtr _instance) : base(_instance)
        {
        }
    }
}
