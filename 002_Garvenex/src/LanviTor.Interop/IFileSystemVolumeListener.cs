using System;

namespace Garvenex.Interfaces
{
	public interface IFileSystemVolumeListener
	{
		void OnVolumeAdded( String sAddedUri );
		void OnVolumeRemoved( String sRemovedUri );
	}
}
