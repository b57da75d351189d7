/*
 * Wraps a native list-item handle and adds no members beyond what Garvenex.BaseObject provides.
 */
using System;

namespace Portal
{
    public class ListItem : Garvenex.BaseObject
    {
        public ListItem(IntPtr _instance)
            : base(_instance)
        {
        }
    }
}
