/*
 * Tests for the log writers and the event-log helper. FileLog writes formatted lines to a file,
 * creating missing folders, obeys the RecordLevel switches, and rotates numbered backups once the
 * file passes 16 MB. FakeLog only has to accept calls without failing. WritetoEventLog is checked
 * through a folder-based event log that an environment variable selects.
 */
using System;
using System.Diagnostics;
using System.IO;
using Tiger.Common.Log;
using Xunit;

namespace Tiger.Common.Tests
{
    public class LogTests
    {
        [Fact]
        public void FileLogWritesInfoAndErrorsUnlessTurnedOff()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "logs", "app.log");
            // Neither the GUID folder nor logs exists yet, so the first write has to create them.
            TigerLog log = new FileLog(file);
            log.WriteInfo("count {0}", 5);
            // A placeholder index past the given arguments raises FormatException to the caller
            // instead of being logged.
            Assert.Throws<FormatException>(() => log.WriteInfo("count {1}", 5));
            // The outer and inner messages are both written, along with a line of # marks.
            log.WriteErr(new TigerException("outer fault", new InvalidOperationException("inner fault")));
            // The first switch turns off plain info lines, while the Warning overload is still
            // written.
            log.RecordLevel(false, true, true, true);
            log.WriteInfo("hidden");
            log.WriteInfo(TigerLogInfoSeverity.Warning, "warned");
            string text = File.ReadAllText(file);
            Assert.Contains("count 5", text);
            Assert.Contains("outer fault", text);
            Assert.Contains("inner fault", text);
            Assert.Contains("#######", text);
            Assert.Contains("warned", text);
            Assert.DoesNotContain("hidden", text);
        }

        [Fact]
        public void FileLogRotatesPastSixteenMegabytes()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            // The log is one byte over 16 MB (16 × 1024 × 1024 + 1), which triggers rotation on
            // the next write.
            using (FileStream fs = File.Create(file)) fs.SetLength(16777217);
            File.WriteAllText(file + ".1", "first");
            File.WriteAllText(file + ".3", "third");
            File.WriteAllText(file + ".4", "fourth");
            // Rotation moves the log to .1 and .1 to .2, and .3 to .4, replacing the old .4;
            // "fresh" goes into a new file.
            new FileLog(file).WriteInfo("fresh");
            Assert.Equal("fresh" + Environment.NewLine, File.ReadAllText(file));
            Assert.Equal(16777217, new FileInfo(file + ".1").Length);
            Assert.Equal("first", File.ReadAllText(file + ".2"));
            Assert.False(File.Exists(file + ".3"));
            Assert.Equal("third", File.ReadAllText(file + ".4"));
            // Removes every rotated copy that shares the file name.
            foreach (string f in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(file) + "*")) File.Delete(f);
        }

        [Fact]
        public void FakeLogWritesNothing()
        {
            // Passes as long as neither call throws.
            TigerLog log = new FakeLog();
            log.WriteInfo("nothing");
            log.WriteErr(new Exception("none"));
        }

        [Fact]
        public void EventLogKeepsTheEntry()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // Mono reads this variable and keeps event logs as files under dir, so no system event
            // log is needed.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + dir);
            string message = "event " + Guid.NewGuid();
            SystemFunction.WritetoEventLog(message);
            SystemFunction.WritetoEventLog(message + " info", EventLogEntryType.Information);
            // Both messages land under the .Net Runtime source: the one-argument call as Error,
            // the overload as Information.
            EventLog log = new EventLog(EventLog.LogNameFromSourceName(".Net Runtime", "."));
            EventLogEntry[] entries = new EventLogEntry[log.Entries.Count];
            log.Entries.CopyTo(entries, 0);
            Assert.Contains(entries, e => e.Message == message && e.EntryType == EventLogEntryType.Error);
            Assert.Contains(entries, e => e.Message == message + " info" && e.EntryType == EventLogEntryType.Information);
        }
    }
}
