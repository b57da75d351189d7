/*
 * Tests the Garvenex.Media audio layer: the input device list, opening and recording on a device
 * with its state changes, format fitting, and making a process recordable with its volume. A
 * listener added to MediaSystem records each event as a string so tests can compare the exact
 * sequence; events stop once it is removed. Recording only starts on an opened device.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Garvenex.Interfaces;
using Garvenex.Media;
using Xunit;
using static Garvenex.Types;
using MediaSystem = Garvenex.Media.System;

namespace Interop.Tests
{
	public class MediaTests
	{
		/// <summary>
		/// Turns each callback into a short string; Heard keeps them in arrival order.
		/// </summary>
		class Listener : IAudioSystemListener
		{
			public readonly List<string> Heard = new List<string>();
			public void OnAudioDeviceListChanged(AudioDeviceListChangeTypes changeTypes) { Heard.Add("list " + changeTypes); }
			public void OnAudioDeviceHasActiveSessionsChanged(string deviceId, bool newValue) { Heard.Add(deviceId + " " + newValue); }
			public void OnAudioProcessChanged(int nProcessId, AudioProcessChangeType changeType) { Heard.Add(nProcessId + " " + changeType); }
		}

		[Fact]
		public void DevicesRecordSilence()
		{
			var devices = MediaSystem.AudioInDevices;
			Assert.Equal(new[] { "Stand-in Microphone", "Stand-in Line In", "Stand-in Speakers (loopback)" },
				Enumerable.Range(0, devices.Count).Select(i => devices[i].Name));
			// Indexing one past the last device gives null instead of throwing.
			Assert.Null(devices[devices.Count]);
			Assert.True(devices.DefaultLoopBackDevice.IsLoopBack);

			var mic = devices.SystemDefault;
			Assert.True(mic.IsDefaultDevice);
			Assert.False(mic.IsLoopBack);
			Assert.Equal(MediaAPI.WASAPI, mic.MediaAPI);
			mic.Open(mic.FindBestFittingAudioFormat(44100, 2, 2));
			mic.StartRecording();
			Assert.True(mic.IsOpened);
			Assert.Equal(AudioDeviceState.RUNNING, devices[0].State);
			Assert.True(mic.HasActiveSessions);
			// The device records silence, so the peak is 0.
			Assert.Equal(0, mic.CurrentPeakVolume);
			mic.Volume = 0.25;
			Assert.Equal(0.25, mic.Volume);
			// Volume is clamped to at most 1.
			mic.Volume = 1.5;
			Assert.Equal(1, mic.Volume);
			mic.Close();
			Assert.False(mic.IsOpened);
			// Close also stops recording.
			Assert.Equal(AudioDeviceState.STOPPED, mic.State);
		}

		[Fact]
		public void RecordingNeedsAnOpenDevicePausesAndStops()
		{
			var lineIn = MediaSystem.AudioInDevices[1];
			var listener = new Listener();
			MediaSystem.AddDeviceListChangedListener(listener);
			// Recording on a closed device fails: the state stays STOPPED and an error is
			// recorded.
			lineIn.StartRecording();
			Assert.Equal(AudioDeviceState.STOPPED, lineIn.State);
			Assert.NotNull(Garvenex.Error.GetLast());

			lineIn.Open(lineIn.FindBestFittingAudioFormat(16000, 1, 1));
			lineIn.StartRecording();
			lineIn.PauseRecording();
			Assert.Equal(AudioDeviceState.PAUSED, lineIn.State);
			// Pausing ends the device's active sessions.
			Assert.False(lineIn.HasActiveSessions);
			lineIn.StartRecording();
			lineIn.StopReording();
			Assert.Equal(AudioDeviceState.STOPPED, lineIn.State);
			Assert.True(lineIn.IsOpened);
			lineIn.Close();
			MediaSystem.RemoveDeviceListChangedListener(listener);
			// The listener hears active-session changes only: True on start, False on pause, True
			// on restart, False on stop.
			Assert.Equal(new[] { "standin:line-in True", "standin:line-in False", "standin:line-in True", "standin:line-in False" }, listener.Heard);
		}

		[Fact]
		public void BestFittingFormatIsClamped()
		{
			var mic = MediaSystem.AudioInDevices.SystemDefault;
			var format = mic.FindBestFittingAudioFormat(44100, 2, 2);
			Assert.Equal(new[] { 44100, 16, 2 }, new[] { format.SampleRate, format.BitRate, format.Channels });
			format = mic.FindBestFittingAudioFormat(50000, 8, 6);
			// The rate is lowered to 48000, the sample size set to 32 bits and the channels
			// limited to 2.
			Assert.Equal(new[] { 48000, 32, 2 }, new[] { format.SampleRate, format.BitRate, format.Channels });
		}

		[Fact]
		public void OwnProcessMadeRecordable()
		{
			int pid = Process.GetCurrentProcess().Id;
			var listener = new Listener();
			Assert.True(MediaSystem.AddDeviceListChangedListener(listener));
			Assert.False(MediaSystem.AddDeviceListChangedListener(listener));
			Assert.True(MediaSystem.IsAppRecordingSupported);
			// Without the create flag the own process is not yet recordable.
			Assert.Null(MediaSystem.GetRecordableAppByProcessId(pid));

			var app = MediaSystem.GetRecordableAppByProcessId(pid, true);
			Assert.Equal(pid, app.ID);
			Assert.True(File.Exists(app.ExePath));
			Assert.Equal(Path.GetFileName(app.ExePath), app.ExeName);
			// DisplayName is the process's command name as /proc reports it.
			Assert.Equal(File.ReadAllText("/proc/self/comm").Trim(), app.DisplayName);
			Assert.Equal(AudioProcess.SessionState.Active, app.State);
			var apps = MediaSystem.GetRecordableApps();
			var ids = new List<int>();
			while (apps.HasMore()) ids.Add(apps.GetNext().ID);
			Assert.Contains(pid, ids);
			Assert.Equal(MediaAPI.APP_RECORDING, app.CreateAppRecorder(false).MediaAPI);

			// The second argument mutes; GetVolume reads that back through its ref flag.
			Assert.True(app.SetVolume(0.5, true));
			bool muted = false;
			Assert.Equal(0.5, MediaSystem.GetRecordableAppByProcessId(pid).GetVolume(ref muted, -1));
			Assert.True(muted);
			// The listener is removed before the last volume change, so only Added and one Volume
			// event are heard.
			Assert.True(MediaSystem.RemoveDeviceListChangedListener(listener));
			app.SetVolume(0.75, false);
			Assert.Equal(new[] { pid + " Added", pid + " Volume" }, listener.Heard);
		}

		[Fact]
		public void UnknownProcessGivesNull()
		{
			// No process has this id, so even with create true nothing is made.
			Assert.Null(MediaSystem.GetRecordableAppByProcessId(int.MaxValue, true));
		}
	}
}
