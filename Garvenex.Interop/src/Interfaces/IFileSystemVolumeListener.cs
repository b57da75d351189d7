/*
 * Callbacks for volumes added or removed, each identified by a URI string.
 */
using System;

namespace Garvenex.Interfaces
{
	public interface IFileSystemVolumeListener
	{
		void OnVolumeAdded( string sAddedUri );
		void OnVolumeRemoved( string sRemovedUri );
	}
}
