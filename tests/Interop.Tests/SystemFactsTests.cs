/*
 * Checks the Garvenex system layer against what .NET and Linux report for the same process. It
 * covers OS and CPU facts, user folders, clocks, memory blocks and their allocation tracking,
 * string comparers, monitor data, the process tree and help files. Most tests compare a Garvenex
 * value with the platform's own answer, such as Environment.ProcessorCount or /proc/self/status.
 * AllocationTrackerHearsEachBlock swaps private static delegates of AllocationTracker by
 * reflection and calls Init after each swap, so it depends on those field names.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Garvenex;
using Xunit;
using GSystem = Garvenex.System;
using StringComparer = Garvenex.StringComparer;

namespace Interop.Tests
{
	public class SystemFactsTests
	{
		[Fact]
		public void FactsOfTheSystem()
		{
			string sDescription = GSystem.GetOSDescription();
			// The test expects a Linux host, and the static and instance forms must agree.
			Assert.StartsWith("Linux ", sDescription);
			Assert.Equal(Environment.ProcessorCount, GSystem.GetProcessorCount());
			using (var system = new GarvenexSystem())
			{
				Assert.Equal(sDescription, system.GetOSDescription());
				Assert.Equal(Environment.ProcessorCount, system.GetProcessorCount());
			}

			string sHome = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			// The generic user folder is the home folder as a folder URI, hence the trailing slash
			// added before conversion.
			Assert.Equal(Pathes.NativePathToUri(sHome + "/"), GSystem.GetUserFilesFolder(GSystem.UserFilesFolderTypes.UserFilesGeneric));
			Assert.True(GSystem.GetUserFilesFolder(GSystem.UserFilesFolderTypes.UserFilesMusic).IsFolder);
			// A folder type with no local folder gives null.
			Assert.Null(GSystem.GetUserFilesFolder(GSystem.UserFilesFolderTypes.Network));
			Assert.Equal("file:///", GSystem.GetOSFolder().ToString());
			Assert.True(File.Exists(Pathes.UriToNativePath(GSystem.GetMainExecutableFile())));
			Assert.False(GSystem.IsWinXP());
			Assert.True(GSystem.SetThreadExecutionState((int)GSystem.ExecutionStates.GARVENEX_FLAG_CONTINUOUS));
		}

		[Fact]
		public void TimeManagerClocks()
		{
			// Millisecond Unix time matches the platform clock within one second.
			Assert.InRange(TimeManager.Time1970Millis - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), -1000, 1000);
			// Microseconds divided down to seconds agree with the seconds clock within one,
			// allowing for the second ticking over between reads.
			Assert.InRange(TimeManager.Time1970Micros / 1000000 - TimeManager.Time1970Seconds, -1, 1);
			// Ticks are 100 ns, so dividing by 10 gives microseconds: an offset of +01:00 is
			// 36,000,000,000 ticks, which is 3,600,000,000 µs.
			Assert.Equal(TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Ticks / 10, TimeManager.TimeZoneDeltaMicros);
			long nMillis = TimeManager.TimeMillis, nMicros = TimeManager.TimeMicros;
			// After a 20 ms sleep both clocks advance by at least 20 ms, and the 5 s upper bound
			// allows for a slow host.
			Thread.Sleep(20);
			Assert.InRange(TimeManager.TimeMillis - nMillis, 20, 5000);
			Assert.InRange(TimeManager.TimeMicros - nMicros, 20000, 5000000);
		}
	}

	public class MemoryBlockTests
	{
		[Fact]
		public void RoundTripOfBytes()
		{
			// Zeros inside and at the end check that Data keeps all five bytes.
			byte[] bytes = { 1, 0, 2, 255, 0 };
			using (var block = new MemoryBlock(bytes))
			{
				Assert.Equal(5, block.Size);
				Assert.Equal(bytes, block.Data);
				var raw = new byte[5];
				// RawData points to unmanaged memory, and copying out of it shows the native block
				// holds the same bytes.
				Marshal.Copy(block.RawData, raw, 0, 5);
				Assert.Equal(bytes, raw);
			}
			// The stream constructor takes the whole stream's content.
			using (var block = new MemoryBlock(new MemoryStream(bytes)))
				Assert.Equal(bytes, block.Data);
			// OwnsInstance is cleared before toByteArray reads the bytes from the raw Instance
			// handle.
			var owned = new MemoryBlock(bytes) { OwnsInstance = false };
			Assert.Equal(bytes, MemoryBlock.toByteArray(owned.Instance));

			// Empty input and the parameterless constructor both give an empty, non-null Data.
			using (var empty = new MemoryBlock(new byte[0]))
			{
				Assert.Equal(0, empty.Size);
				Assert.Empty(empty.Data);
			}
			using (var empty = new MemoryBlock())
				Assert.Empty(empty.Data);
		}

		/// <summary>
		/// A ConcurrentBag tolerates adds from threads other than the test's.
		/// </summary>
		static ConcurrentBag<string> s_heard = new ConcurrentBag<string>();
		/// <summary>
		/// The tracker's own delegates, saved so HeardAlloc and HeardFree can forward to them and
		/// finally can put them back.
		/// </summary>
		static Delegate s_onAlloc, s_onFree;

		/// <summary>
		/// Records the size, then forwards to the saved delegate so the tracker's own work still
		/// runs.
		/// </summary>
		static void HeardAlloc(uint n, IntPtr p) { s_heard.Add("alloc " + n); s_onAlloc.DynamicInvoke(n, p); }
		static void HeardFree(uint n, IntPtr p) { s_heard.Add("free " + n); s_onFree.DynamicInvoke(n, p); }

		[Fact]
		public void AllocationTrackerHearsEachBlock()
		{
			// The tracker's callbacks add and remove GC pressure; the test listens in front of them.
			var flags = BindingFlags.NonPublic | BindingFlags.Static;
			FieldInfo alloc = typeof(AllocationTracker).GetField("m_OnAllocCallbackFunc", flags);
			FieldInfo free = typeof(AllocationTracker).GetField("m_OnFreeCallbackFunc", flags);
			s_onAlloc = (Delegate)alloc.GetValue(null);
			s_onFree = (Delegate)free.GetValue(null);
			try
			{
				// CreateDelegate binds the private static method to the field's own delegate type,
				// whose signature must be (uint, IntPtr).
				alloc.SetValue(null, Delegate.CreateDelegate(alloc.FieldType, typeof(MemoryBlockTests).GetMethod(nameof(HeardAlloc), flags)));
				free.SetValue(null, Delegate.CreateDelegate(free.FieldType, typeof(MemoryBlockTests).GetMethod(nameof(HeardFree), flags)));
				// Init runs after the swap so the tracker takes up the new delegates.
				AllocationTracker.Instance.Init();
				using (var block = new MemoryBlock(new byte[12345]))
					Assert.Contains("alloc 12345", s_heard);
				Assert.Contains("free 12345", s_heard);
			}
			finally
			{
				// Restoring the fields and rerunning Init puts the tracker's own callbacks back
				// even when an assert failed.
				alloc.SetValue(null, s_onAlloc);
				free.SetValue(null, s_onFree);
				AllocationTracker.Instance.Init();
			}
		}
	}

	public class StringComparerTests
	{
		[Fact]
		public void ComparerTypes()
		{
			// Type 2 compares digit runs by value, so file2 < file10, and ignores case.
			var natural = StringComparer.CreateStringComparer(2);
			Assert.True(natural.CompareStrings("file2", "file10") < 0);
			Assert.True(natural.CompareStrings("File10", "file9") > 0);
			Assert.Equal(0, natural.CompareStrings("FILE2.txt", "file2.TXT"));
			// A string that is a prefix of another sorts first.
			Assert.True(natural.CompareStrings("file2", "file2a") < 0);

			// Type 1 ignores case (Straße equals STRAßE) but compares digits as text, so '2' > '1'
			// puts file2 after file10.
			var ignoringCase = StringComparer.CreateStringComparer(1);
			Assert.Equal(0, ignoringCase.CompareStrings("Straße", "STRAßE"));
			Assert.True(ignoringCase.CompareStrings("file2", "file10") > 0);

			// Type 0 is ordinal: 'A' (65) < 'a' (97).
			var ordinal = StringComparer.CreateStringComparer(0);
			Assert.True(ordinal.CompareStrings("ABC", "abc") < 0);
			Assert.Equal(0, ordinal.CompareStrings("abc", "abc"));

			// An unknown type gives null.
			Assert.Null(StringComparer.CreateStringComparer(3));
		}
	}

	public class SystemInformationTests
	{
		[Fact]
		public void StandInMonitor()
		{
			// The monitor data is fixed: one primary 1920×1080 monitor at 32 bits and 96 DPI, so
			// index 1 has no monitor.
			Assert.Equal(1, SystemInformation.GetMonitorCount());
			var monitor = SystemInformation.GetPrimaryMonitorInformation();
			Assert.True(monitor.IsPrimary);
			Assert.Equal(new System.Drawing.Rectangle(0, 0, 1920, 1080), monitor.Bounds);
			Assert.Equal(32, monitor.BitsPerPixel);
			Assert.Equal(96, SystemInformation.GetMonitorDPI(SystemInformation.GetPrimaryMonitorIndex()));
			Assert.Null(SystemInformation.GetMonitorInformationByIndex(1));

			// The two-argument form checks against the monitor size: 1280×720 fits and 2560×1440
			// does not. With 1280×720 as the second pair, the four-argument form accepts 100×100
			// and rejects 1000×100.
			Assert.True(SystemInformation.CheckAvailableDisplaySize(1280, 720));
			Assert.False(SystemInformation.CheckAvailableDisplaySize(2560, 1440));
			Assert.True(SystemInformation.CheckAvailableDisplaySize(100, 100, 1280, 720));
			Assert.False(SystemInformation.CheckAvailableDisplaySize(1000, 100, 1280, 720));
		}

		/// <summary>
		/// Drains a TypedEnum into a list, checking HasMore before each GetNext.
		/// </summary>
		static List<ProcessInformatioNode> All(TypedEnum<ProcessInformatioNode> e)
		{
			var nodes = new List<ProcessInformatioNode>();
			while (e.HasMore()) nodes.Add(e.GetNext());
			return nodes;
		}

		[Fact]
		public void OwnProcessAndItsChild()
		{
			int nPid = Process.GetCurrentProcess().Id;
			// The parent id comes from the PPid: line of /proc/self/status, after its
			// five-character label.
			int nParent = int.Parse(File.ReadAllLines("/proc/self/status").First(l => l.StartsWith("PPid:")).Substring(5).Trim());
			var self = SystemInformation.FindProcessById(nPid);
			Assert.Equal(nParent, self.ParentProcessId);
			// ExecutableName is the file name of the main executable.
			Assert.Equal(Path.GetFileName(Pathes.UriToNativePath(GSystem.GetMainExecutableFile())), self.ExecutableName);
			Assert.Equal(nPid, SystemInformation.FindProcessFor(p => p.ProcessId == nPid).ProcessId);
			Assert.Null(SystemInformation.FindProcessFor(p => false));
			// The parent process appears in the full process list.
			Assert.Contains(All(SystemInformation.GetProcesses()), p => p.ProcessId == nParent);

			// With UseShellExecute false, sleep starts as a direct child of this process, which
			// GetChildProcesses must find.
			using (var child = Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false }))
			{
				try
				{
					// until the child has exec'd, it is a copy of mono
					for (int i = 0; i < 100 && File.ReadAllText("/proc/" + child.Id + "/comm").Trim() != "sleep"; i++)
						System.Threading.Thread.Sleep(20);
					// Single fails if the child shows up zero times or more than once.
					var node = All(self.GetChildProcesses()).Single(p => p.ProcessId == child.Id);
					Assert.Equal("sleep", node.ExecutableName);
				}
				finally { child.Kill(); }
			}
		}
	}

	public class HelpTests
	{
		[Fact]
		public void HelpOfAFile()
		{
			using (var temp = new TempFolder())
			using (var manager = new HelpManager())
			{
				// The page holds an element with id intro, the topic opened next.
				string sFile = temp.File("manual.html", "<h1 id=\"intro\">Intro</h1>");
				Help help = manager.CreateHelp(Pathes.NativePathToUri(sFile));
				Assert.NotNull(help);
				help.ShowTopic("intro");
				help.Dispose();

				// A missing file gives null and leaves a FileNotFoundException in Error.GetLast.
				Assert.Null(manager.CreateHelp(Pathes.NativePathToUri(temp.Path + "/missing.html")));
				Assert.IsType<FileNotFoundException>(Error.GetLast());
			}
		}
	}
}
