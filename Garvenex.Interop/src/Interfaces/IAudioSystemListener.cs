/*
 * Declares callbacks that report changes to the device list, per-device active sessions and
 * per-process audio.
 */
using System;

namespace Garvenex.Interfaces
{
	/// <summary>
	/// Values combine bitwise. For example, InputDevices | DevicesAddedOrRemoved is 1 | 8 = 9.
	/// </summary>
	[Flags]
	public enum AudioDeviceListChangeTypes
	{
		None = 0,

		InputDevices = 1 << 0,
		OutputDevices = 1 << 1,
		LoopbackDevices = 1 << 2,
		/// <summary>
		/// Equals 1 | 2 | 4 = 7, covering the three device-type bits only.
		/// </summary>
		AllDeviceTypes =
			InputDevices |
			OutputDevices |
			LoopbackDevices,

		DevicesAddedOrRemoved = 1 << 3,

		Error = 1 << 4
	}

	public enum AudioProcessChangeType
	{
		Added,
		Removed,
		StateChanged,
		Volume
	}

	public interface IAudioSystemListener
	{
		void OnAudioDeviceListChanged( AudioDeviceListChangeTypes changeTypes );
		void OnAudioDeviceHasActiveSessionsChanged( string deviceId, Boolean newValue );
		void OnAudioProcessChanged( Int32 nProcessId, AudioProcessChangeType changeType );
	}
}
