/*
 * Tests BackupManager's version store on a temporary SQLite file, and FileManager's naming and
 * extension helpers. xUnit builds a new instance for each test, so each test gets its own folder
 * under the temp path and an empty Backup table, and Dispose removes both. Versions are added
 * through OnTimer, or through the helper's Insert when they need chosen dates, and are then
 * counted or queried back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;
using talnelor;
using Xunit;

namespace talnelor.Tests
{
    public class FilesTests : IDisposable
    {
        // OpenDb (and GetBackupsForPath) also hold a WPF MessageBox, which cannot load here, so the
        // test opens the temporary database itself and lets BackupManager create its table.
        class TempBackupManager : BackupManager
        {
            public TempBackupManager(string file)
            {
                db = new SQLiteConnection(file);
                CreateDb();
            }

            public int Count(string path) => db.ExecuteScalar<int>("SELECT count(*) FROM Backup WHERE path = ?", path);

            /// <summary>
            /// Sets Date directly, so a test can place versions at chosen ages.
            /// </summary>
            public void Insert(string path, string body, DateTime date) => db.Insert(new Backup(path, body) { Date = date });
        }

        /// <summary>
        /// A fresh GUID per instance keeps each test's folder apart from every other.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "files-tests-" + Guid.NewGuid().ToString("N"));
        readonly TempBackupManager backups;

        public FilesTests()
        {
            Directory.CreateDirectory(dir);
            backups = new TempBackupManager(Path.Combine(dir, "backups.sqlite"));
        }

        public void Dispose()
        {
            // The manager is disposed before its folder is deleted, because the database file
            // lives inside that folder.
            backups.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TypingStoresVersionsSkipsRepeatsAndPrunesCloseOnes()
        {
            var path = Path.Combine(dir, "a.md");
            backups.OnTimer(path, "one");
            backups.OnTimer(path, "one");
            // The repeated OnTimer call stores nothing, and AddBackup of a body equal to the
            // latest still answers true without adding a row.
            Assert.True(backups.AddBackup(new Backup(path, "one")));
            Assert.Equal(1, backups.Count(path));

            backups.OnTimer(path, "two");
            Assert.True(backups.IsLatest(new Backup(path, "two")));
            Assert.Equal(2, backups.Count(path));

            // A third version minutes later: the middle one is pruned, newest and oldest stay.
            backups.OnTimer(path, "three");
            Assert.Equal(2, backups.Count(path));
            Assert.True(backups.IsLatest(new Backup(path, "three")));
        }

        [Fact]
        public void OptimizeListKeepsOnePerHourDayAndWeekByAge()
        {
            var now = DateTime.Now;
            var ages = new[] { TimeSpan.Zero, TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(30), TimeSpan.FromHours(2),
                TimeSpan.FromDays(2), TimeSpan.FromDays(2) + TimeSpan.FromHours(1), TimeSpan.FromDays(3),
                TimeSpan.FromDays(40), TimeSpan.FromDays(43), TimeSpan.FromDays(50), TimeSpan.FromDays(51) };
            var list = ages.Select(age => new Backup("x.md", "t") { Date = now - age }).ToList();

            // OptimizeList returns the backups to drop, not the ones kept; IndexOf maps them back
            // to positions in ages.
            var removed = backups.OptimizeList(list).Select(b => list.IndexOf(b));

            // 10 and 30 min (same hour as newest), 2 d 1 h (same day as 2 d), 43 d (same week as 40 d);
            // the oldest one is always kept.
            Assert.Equal(new[] { 1, 2, 5, 8 }, removed);
            // A single backup has nothing to drop.
            Assert.Empty(backups.OptimizeList(list.Take(1).ToList()));
        }

        [Fact]
        public void LocationListsLatestVersionOfEachFileInsideTheFolderOnly()
        {
            var notes = Path.Combine(dir, "notes");
            var a = Path.Combine(notes, "a.md");
            var b = Path.Combine(notes, "sub", "b.md");
            var now = DateTime.Now;
            backups.Insert(a, "old", now.AddHours(-3));
            backups.Insert(a, "new", now.AddHours(-1));
            backups.Insert(b, "b", now);
            // notes2 shares the "notes" prefix but is a different folder, so c.md must not appear.
            backups.Insert(Path.Combine(dir, "notes2", "c.md"), "c", now);

            var list = backups.GetBackupsForLocation(notes).OrderBy(x => x.Path).ToList();

            Assert.Equal(new[] { a, b }, list.Select(x => x.Path));
            // Sorted by path, a comes first, and of its two rows only the later one, "new", is
            // listed.
            Assert.Equal("new", list[0].Body);
            // PathInLocation is the folder's own name joined to the subfolder, not a full path.
            Assert.Equal(new[] { "notes", "notes" + Path.DirectorySeparatorChar + "sub" }, list.Select(x => x.PathInLocation));
        }

        [Fact]
        public void DisposeWithoutOpenDatabaseDoesNotThrow()
        {
            // This manager never opened a database.
            new BackupManager().Dispose();
        }

        [Fact]
        public void UniqueNameNumbersTakenFilesAndFolders()
        {
            Assert.Equal(Path.Combine(dir, "tmpword.docx"), FileManager.CreateFileWithUniqueName(dir, "tmpword.docx", 3));
            File.WriteAllText(Path.Combine(dir, "tmpword.docx"), "");
            File.WriteAllText(Path.Combine(dir, "tmpword 1.docx"), "");
            // With the plain name and number 1 taken, the next free number, 2, is used.
            Assert.Equal(Path.Combine(dir, "tmpword 2.docx"), FileManager.CreateFileWithUniqueName(dir, "tmpword.docx", 3));
            Directory.CreateDirectory(Path.Combine(dir, "tmpword"));
            // A folder also counts as taken, and a name without an extension gets its number at
            // the end.
            Assert.Equal(Path.Combine(dir, "tmpword 1"), FileManager.CreateFileWithUniqueName(dir, "tmpword", 3));
            // A limit of 2 covers only the plain name and number 1, which are both taken, so the
            // result is null; with a limit of 3 the name numbered 2 was returned.
            Assert.Null(FileManager.CreateFileWithUniqueName(dir, "tmpword.docx", 2));
        }

        [Theory]
        [InlineData("notes.md", true)]
        [InlineData("NOTES.MD", true)]
        [InlineData("a.markdown", true)]
        [InlineData("a.txt", true)]
        [InlineData("a.csv", false)]
        [InlineData("a.mdx", false)]
        public void MarkdownIsKnownByExtension(string path, bool expected)
        {
            // The match ignores case, and .mdx fails, so the whole extension must match.
            Assert.Equal(expected, FileManager.IsMarkdown(path));
        }
    }
}
