/*
 * Tests the text-file log, the log manager, XML value stores and the mail outbox through files in
 * temporary folders. A log is opened with lock and backup suffixes and a backup count; its lock
 * file exists while the owning wrapper is open and is removed on Dispose, so content is read only
 * after that. Every written line starts with a 24-character timestamp and space, then level and
 * component. Value stores are written, disposed and reopened to prove persistence, and mail is
 * sent to an outbox folder named by an environment variable.
 */
using System;
using System.IO;
using System.Linq;
using Garvenex;
using Xunit;

namespace Interop.Tests
{
	[Collection("Global state")]    // the mail test sets the outbox in the environment
	public class LogStoreMailTests
	{
		static Log OpenLog(string sPath, int backupCount = 0)
		{
			// With backupCount 0 no backups are kept; with 2, each open shifts the log into .bak1
			// and .bak1 into .bak2.
			return Log.CreateTextFileLog(Pathes.NativePathToUri(sPath), ".lock", ".bak", backupCount);
		}

		[Fact]
		public void TextFileLogWritesItsLines()
		{
			using (var dir = new TempFolder())
			{
				string sPath = Path.Combine(dir.Path, "app.log");
				var log = OpenLog(sPath);
				Assert.True(File.Exists(sPath + ".lock"));
				using (new Log(log.Instance) { OwnsInstance = false }) { }    // a wrapper that does not own the log leaves it open
				Assert.True(File.Exists(sPath + ".lock"));
				var time = new DateTime(2020, 1, 2, 3, 4, 5, 678, DateTimeKind.Utc);
				// Converts the UTC time into milliseconds from the base the code uses, so the
				// first line must show that time in local form to the millisecond.
				long garvenexTime = (long)(time - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
				// Level 1 is written as INFO.
				log.Log_(1, "main", "given time", garvenexTime);
				// With the minimum raised to Info, the debug entry below is dropped.
				log.MinLogLevel = Log.LogLevel.LevelInfo;
				log.logDebug("main", "dropped");
				// Intent indents the following entries: the warning gets two extra spaces until
				// Unintent.
				log.Intent(1, "main", "outer");
				log.logWarning("main", "inner");
				log.Unintent(1, "main", "back");
				// logException writes at ERROR with "Exception: "; logFeatureStart and
				// logInfoValue add their own prefixes.
				log.logException("main", "boom");
				log.logFeatureStart("main", "export");
				log.logInfoValue("version", "1.2");
				log.Dispose();

				Assert.False(File.Exists(sPath + ".lock"));
				string[] lines = File.ReadAllLines(sPath);
				Assert.Equal(time.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff") + " INFO main: given time", lines[0]);
				// Skip(1) leaves out the first line, already checked with its timestamp.
				string[] texts = lines.Skip(1).Select(s => s.Substring(24)).ToArray();
				Assert.Equal(new[] {
					"INFO main: outer",
					"WARNING main:   inner",
					"INFO main: back",
					"ERROR main: Exception: boom",
					"INFO main: Feature start: export",
					"INFO version = 1.2" }, texts);
			}
		}

		[Fact]
		public void BackupsRotateOnEachOpen()
		{
			using (var dir = new TempFolder())
			{
				string sPath = Path.Combine(dir.Path, "app.log");
				// Four opens with two backups: run 4 is current, 3 and 2 sit in .bak1 and .bak2,
				// and run 1 is dropped since no .bak3 is made.
				for (int i = 1; i <= 4; i++)
					using (var log = OpenLog(sPath, 2))
						log.logInfo("run", i.ToString());
				Assert.EndsWith("run: 4", File.ReadAllText(sPath).Trim());
				Assert.EndsWith("run: 3", File.ReadAllText(sPath + ".bak1").Trim());
				Assert.EndsWith("run: 2", File.ReadAllText(sPath + ".bak2").Trim());
				Assert.False(File.Exists(sPath + ".bak3"));
			}
		}

		[Fact]
		public void LogManagerHandsEntriesToTheLogsOfTheirComponent()
		{
			using (var dir = new TempFolder())
			{
				string sA = Path.Combine(dir.Path, "a.log"), sB = Path.Combine(dir.Path, "b.log"), sAll = Path.Combine(dir.Path, "all.log");
				// LogManager.Instance is shared by the process, which is why each log is removed
				// again before it is disposed.
				var manager = LogManager.Instance;
				var logs = new[] { OpenLog(sA), OpenLog(sB), OpenLog(sAll) };
				// The empty component receives the entries of every component, as all.log shows.
				string[] components = { "test.a", "test.b", "" };
				for (int i = 0; i < 3; i++) manager.addLog(components[i], logs[i]);
				manager.logInfo("test.a", "hello");
				// addAllInfos writes system details under the component: displays, processes,
				// processors and the executable.
				manager.addAllInfos("test.a");
				for (int i = 0; i < 3; i++) { manager.removeLog(components[i], logs[i]); logs[i].Dispose(); }
				// After removal this entry reaches no file.
				manager.logInfo("test.a", "after removal");

				string sLogA = File.ReadAllText(sA);
				Assert.Contains("INFO test.a: hello", sLogA);
				Assert.Contains("test.a: Display 0 (primary): 1920x1080", sLogA);
				Assert.Contains("test.a: Processes: ", sLogA);
				Assert.Contains("test.a: Processors: " + Environment.ProcessorCount, sLogA);
				Assert.Contains("test.a: Executable /", sLogA);
				Assert.Contains("INFO test.a: hello", File.ReadAllText(sAll));
				// b.log stays empty because no entry was for test.b.
				Assert.Equal("", File.ReadAllText(sB));
				Assert.DoesNotContain("after removal", sLogA);
			}
		}

		[Fact]
		public void EmptyXmlStoreKeepsValues()
		{
			// An in-memory store; a name never stored returns the given default.
			using (var store = ValueStore.CreateEmptyXmlValueStore())
			{
				store.StoreInt("n", 7);
				Assert.Equal(7, store.LoadInt("n", 0));
				Assert.Equal("none", store.LoadString("s", "none"));
			}
		}

		[Fact]
		public void FileStoreIsReadBackByALaterOpen()
		{
			using (var dir = new TempFolder())
			{
				var uri = Pathes.NativePathToUri(Path.Combine(dir.Path, "settings.xml"));
				// Opening a missing file for Read gives null; ReadWrite creates it.
				Assert.Null(ValueStore.CreateValueStore(uri, ValueStore.Access.Read));
				using (var store = ValueStore.CreateValueStore(uri, ValueStore.Access.ReadWrite))
				{
					// XML special characters and a non-ASCII letter must survive the write and the
					// reread.
					store.StoreString("name", "a <b> & \"c\" é");
					store.StoreInt("count", -3);
					store.StoreDouble("ratio", 0.1);
					store.StoreBool("on", true);
					// Sub stores nest two levels deep and are closed before the outer store.
					using (var sub = store.OpenSubStore("window", ValueStore.Access.Write))
					using (var deeper = sub.OpenSubStore("pos", ValueStore.Access.Write))
						deeper.StoreInt("x", 42);
				}
				using (var store = ValueStore.CreateValueStore(uri, ValueStore.Access.Read))
				{
					Assert.Equal("a <b> & \"c\" é", store.LoadString("name", null));
					Assert.Equal(-3, store.LoadInt("count", 0));
					// 0.1 must come back exactly, so the double keeps its full precision.
					Assert.Equal(0.1, store.LoadDouble("ratio", 0));
					Assert.True(store.LoadBool("on", false));
					Assert.Equal(5, store.LoadInt("missing", 5));
					Assert.True(store.LoadBool("missing", true));
					Assert.Equal(42, store.OpenSubStore("window", ValueStore.Access.Read).OpenSubStore("pos", ValueStore.Access.Read).LoadInt("x", 0));
					// A sub store that was never written opens as null for Read.
					Assert.Null(store.OpenSubStore("nothing", ValueStore.Access.Read));
					var names = store.GetValueNameEnum();
					var list = new System.Collections.Generic.List<string>();
					// The name enumeration ends with an empty string, not null.
					for (string s = names.GetNext(); s != ""; s = names.GetNext()) list.Add(s);
					// Only the top-level value names come back, sorted; the sub store window is
					// not among them.
					Assert.Equal(new[] { "count", "name", "on", "ratio" }, list);
				}
			}
		}

		[Fact]
		public void MailSendWritesAnEmlIntoTheOutbox()
		{
			using (var dir = new TempFolder())
			{
				string sOutbox = Path.Combine(dir.Path, "outbox");
				// The outbox variable is process-wide; finally clears it again.
				Environment.SetEnvironmentVariable("GARVENEX_MAIL_OUTBOX", sOutbox);
				try
				{
					// 200 bytes give 268 base64 characters, enough for the two full 76-character
					// lines checked below.
					byte[] bytes = Enumerable.Range(0, 200).Select(i => (byte)i).ToArray();
					string sAttachment = Path.Combine(dir.Path, "data.bin");
					File.WriteAllBytes(sAttachment, bytes);
					dir.File("note.txt", "read me");

					// Sending with only a subject fails and records an error.
					Assert.True(MailManager.IsMailerAvailable());
					var mail = MailManager.CreateMail();
					mail.SetSubject("Report");
					Assert.False(mail.Send());
					Assert.NotNull(Error.GetLast());

					mail.SetNote("Hello\nworld");
					mail.AddTORecipient("ann@example.org");
					mail.AddTORecipient("bob@example.org");
					mail.AddCCRecipient("cid@example.org");
					mail.AddAttachmentFile(sAttachment);
					// Attachments can be given as a native path or as a Uri.
					mail.AddAttachmentFile(Pathes.NativePathToUri(Path.Combine(dir.Path, "note.txt")));
					Assert.True(mail.Send());

					string sEml = File.ReadAllText(Directory.GetFiles(sOutbox, "*.eml").Single());
					// Several TO recipients share one header line, joined with ", " and ended by
					// CRLF.
					Assert.Contains("To: ann@example.org, bob@example.org\r\n", sEml);
					Assert.Contains("Cc: cid@example.org\r\n", sEml);
					Assert.Contains("Subject: Report\r\n", sEml);
					// Line breaks in the note become CRLF.
					Assert.Contains("Hello\r\nworld", sEml);
					string sBase64 = Convert.ToBase64String(bytes);
					// The attachment's base64 is wrapped into 76-character lines, each followed by
					// CRLF.
					Assert.Contains(sBase64.Substring(0, 76) + "\r\n" + sBase64.Substring(76, 76) + "\r\n", sEml);
					Assert.Contains(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("read me")), sEml);

					// One missing attachment makes the whole send fail with FileNotFoundException.
					mail.AddAttachmentFile(Path.Combine(dir.Path, "missing.bin"));
					Assert.False(mail.Send());
					Assert.IsType<FileNotFoundException>(Error.GetLast());
					mail.Dispose();
				}
				finally
				{
					Environment.SetEnvironmentVariable("GARVENEX_MAIL_OUTBOX", null);
				}
			}
		}
	}
}
