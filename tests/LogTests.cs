/*
 * Tests WindowLog and WebLog against real files, each test working in its own temporary folder.
 * Covered are the naming of dated and named log files and the line format, level filtering,
 * age-based deletion of logs and backups, and size-based moves into the backup folder. Also
 * covered are writes that continue when a backup fails, free-form files, and web logging inside a
 * hosted ASP.NET site.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using Log;
using Xunit;

namespace TalnoNor.Tests
{
    public class LogTests
    {
        /// <summary>
        /// A fresh folder named with a GUID keeps each test from seeing another test's files;
        /// ProgramTests also uses it.
        /// </summary>
        internal static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "talnonor-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static WindowLog NewLog(string folder)
        {
            // With base name "App", WriteLog calls without a file name go to App_yyyyMMdd.log, as
            // the first test checks.
            WindowLog log = new WindowLog("App");
            log.DirectoryPath = folder;
            return log;
        }

        /// <summary>
        /// Creates a one-byte file and backdates both its creation and write times by Days, so age
        /// checks see it as Days old on Windows and on Mono.
        /// </summary>
        private static string Aged(string FilePath, int Days)
        {
            File.WriteAllText(FilePath, "x");
            // Windows keeps the creation time; Mono on Linux reports the older of ctime and mtime.
            File.SetCreationTime(FilePath, DateTime.Now.AddDays(-Days));
            File.SetLastWriteTime(FilePath, DateTime.Now.AddDays(-Days));
            return FilePath;
        }

        [Fact]
        public void WriteLogNamesFileByDateOrAfterFileNameAndFormatsLine()
        {
            string folder = NewFolder();
            WindowLog log = NewLog(folder);
            log.WriteLog(Mode.LogMode.INFO, "hello");
            log.WriteLog(Mode.LogMode.ERROR, "After", "broken");

            string[] dated = File.ReadAllLines(Path.Combine(folder, "App_" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
            Assert.Single(dated);
            // Expected line: a timestamp with milliseconds after a comma, the level padded to five
            // characters in brackets, three spaces, then the message.
            Assert.Matches(new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d,\d{3} \[INFO \]   hello$"), dated[0]);
            Assert.EndsWith(" [ERROR]   broken", File.ReadAllLines(Path.Combine(folder, "After.log"))[0]);
        }

        [Fact]
        public void LevelTwoDropsInfoAndLevelThreeKeepsOnlyError()
        {
            string folder = NewFolder();
            WindowLog log = NewLog(folder);
            // As asserted below, level 2 keeps DEBUG but drops INFO, and level 3 keeps only ERROR.
            log.Level = 2;
            log.WriteLog(Mode.LogMode.INFO, "L", "info2");
            log.WriteLog(Mode.LogMode.DEBUG, "L", "debug2");
            log.Level = 3;
            log.WriteLog(Mode.LogMode.DEBUG, "L", "debug3");
            log.WriteLog(Mode.LogMode.ERROR, "L", "error3");

            string text = File.ReadAllText(Path.Combine(folder, "L.log"));
            Assert.Contains("[DEBUG]   debug2", text);
            Assert.Contains("[ERROR]   error3", text);
            Assert.DoesNotContain("info2", text);
            Assert.DoesNotContain("debug3", text);
        }

        [Fact]
        public void DeleteAndDeleteBackupRemoveOnlyOldLogFiles()
        {
            string folder = NewFolder();
            WindowLog log = NewLog(folder);
            Directory.CreateDirectory(log.BackupDirectoryPath);
            string old = Aged(Path.Combine(folder, "old.log"), 10);
            string oldOther = Aged(Path.Combine(folder, "old.dat"), 10);
            string recent = Aged(Path.Combine(folder, "recent.log"), 2);
            string oldBackup = Aged(Path.Combine(log.BackupDirectoryPath, "old_1.log"), 10);
            string recentBackup = Aged(Path.Combine(log.BackupDirectoryPath, "recent_1.log"), 2);

            // An age limit of 0 deletes nothing. With 7, only old.log goes: recent.log is 2 days
            // old and old.dat is not a .log file.
            Assert.Equal(0, log.Delete(0));
            Assert.True(File.Exists(old));
            Assert.Equal(1, log.Delete(7));
            Assert.Equal(1, log.DeleteBackup(7));

            Assert.False(File.Exists(old));
            Assert.False(File.Exists(oldBackup));
            Assert.True(File.Exists(oldOther));
            Assert.True(File.Exists(recent));
            Assert.True(File.Exists(recentBackup));
        }

        [Fact]
        public void BackupMovesFilesOverMaxSizeToFirstFreeNumberedName()
        {
            string folder = NewFolder();
            WindowLog log = NewLog(folder);
            Directory.CreateDirectory(log.BackupDirectoryPath);
            // big_1.log already exists, so the backup must choose big_2.log and leave the earlier
            // file unchanged.
            File.WriteAllText(Path.Combine(log.BackupDirectoryPath, "big_1.log"), "earlier");
            File.WriteAllBytes(Path.Combine(folder, "big.log"), new byte[1024 * 1024]);
            File.WriteAllText(Path.Combine(folder, "small.log"), "x");

            // With 1 as the size limit, the 1048576-byte file is moved and the one-byte file
            // stays, so a file exactly at the limit counts as over it.
            Assert.Equal(1, log.Backup(1));

            Assert.False(File.Exists(Path.Combine(folder, "big.log")));
            Assert.True(File.Exists(Path.Combine(folder, "small.log")));
            Assert.Equal(1024 * 1024, new FileInfo(Path.Combine(log.BackupDirectoryPath, "big_2.log")).Length);
            Assert.Equal("earlier", File.ReadAllText(Path.Combine(log.BackupDirectoryPath, "big_1.log")));
        }

        [Fact]
        public void FailedBackupOfOversizedErrorLogEnds()
        {
            string folder = NewFolder();
            WindowLog log = NewLog(folder);
            // MaxSize 1 makes the 1 MB LogError.log oversized, so the write attempts a backup that
            // cannot succeed.
            log.MaxSize = 1;
            // A file named LogBK keeps the backup folder from being made; an append-only folder
            // keeps the oversized LogError.log from being deleted, even by root.
            File.WriteAllText(log.BackupDirectoryPath, "not a folder");
            string errorLog = Path.Combine(folder, "LogError.log");
            File.WriteAllBytes(errorLog, new byte[1024 * 1024]);
            System.Diagnostics.Process.Start("chattr", "+a " + folder).WaitForExit();
            try
            {
                log.WriteLog(Mode.LogMode.ERROR, "LogError", "kept");
            }
            finally
            {
                // Clearing the append-only flag in finally lets the folder be changed and removed
                // again even when the write throws.
                System.Diagnostics.Process.Start("chattr", "-a " + folder).WaitForExit();
            }

            // The message must still be appended to the oversized file, showing that a failed
            // backup neither blocks nor endlessly repeats the write.
            Assert.EndsWith("[ERROR]   kept", File.ReadAllText(errorLog).TrimEnd());
        }

        [Fact]
        public void WriteFreeJoinsLinesWithCrLfIntoNamedFile()
        {
            string folder = NewFolder();
            FileInfo written = NewLog(folder).WriteFree("Free", "csv", new ArrayList { "a,1", "b,2" });

            Assert.NotNull(written);
            // StartsWith tolerates a trailing line break after the last line.
            Assert.StartsWith("a,1\r\nb,2", File.ReadAllText(Path.Combine(folder, "Free.csv")));
        }

        /// <summary>
        /// Deriving from MarshalByRefObject lets CreateApplicationHost build this object inside the
        /// site's app domain and lets the test call it across the domain boundary.
        /// </summary>
        public class WebHost : MarshalByRefObject
        {
            public void Write(string Message)
            {
                // Gives WebLog a current HttpContext inside the hosted site; the log is expected
                // under the site root's Export folder.
                HttpContext.Current = new HttpContext(new SimpleWorkerRequest("default.aspx", "", new StringWriter()));
                new WebLog("Web").WriteLog(Mode.LogMode.INFO, Message);
            }
        }

        [Fact]
        public void WebLogWritesUnderSiteRootExport()
        {
            string site = NewFolder();
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            // The hosted site loads assemblies from its own bin folder, so the test assemblies,
            // including the one with WebHost, are copied there first.
            foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                File.Copy(dll, Path.Combine(site, "bin", Path.GetFileName(dll)));
            }
            WebHost host = (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", site);
            host.Write("from the site");

            string file = Path.Combine(site, "Export", "Web_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            Assert.EndsWith("[INFO ]   from the site", File.ReadAllLines(file)[0]);
        }
    }
}
