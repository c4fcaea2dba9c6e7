/*
 * Keeps a per-path history of text snapshots in an SQLite file and thins that history out as it
 * grows. OnTimer, AddBackup and AddBackups insert a snapshot only when its body differs from the
 * newest stored one for the same path. Every add is then followed by OptimizeBackups, which loads
 * that path's rows newest first, lets OptimizeList pick the redundant ones and deletes them by
 * identifier. Start must run before any other call, because it opens the connection that every
 * query uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AutoUpdaterDotNET;
using SQLite;
using SqlKata;

namespace talnelor
{
	public class BackupManager : DbManagerBase
	{
		public BackupManager()
		{

		}
		protected override string DbFileName()
		{
			return "backups.sqlite";
		}

		protected override bool CreateDb()
		{
			// identifier is UNIQUE, so inserting a Backup whose identifier is already stored
			// throws, and AddBackup then reports false.
			ExecuteSqlCommand(@"CREATE TABLE IF NOT EXISTS Backup (
            identifier TEXT UNIQUE NOT NULL DEFAULT '',
            body TEXT NOT NULL DEFAULT '',
            date REAL NOT NULL DEFAULT 0,
            path TEXT NOT NULL DEFAULT '',
            locationIdentifier TEXT NOT NULL DEFAULT '',
            locationDisplayName TEXT NOT NULL DEFAULT '',
            locationRelativePath TEXT NOT NULL DEFAULT '',
            locationRelativePathComponentsCount INTEGER NOT NULL DEFAULT 0);");

			ExecuteSqlCommand("CREATE INDEX IF NOT EXISTS Identifier ON Backup (identifier);");
			ExecuteSqlCommand("CREATE INDEX IF NOT EXISTS Path ON Backup (path);");

			ExecuteSqlCommand("CREATE INDEX IF NOT EXISTS LocationIdentifier ON Backup (locationIdentifier);");
			ExecuteSqlCommand("CREATE INDEX IF NOT EXISTS LocationRelativePath ON Backup (locationRelativePath);");
			ExecuteSqlCommand("CREATE INDEX IF NOT EXISTS LocationRelativePathComponentsCount ON Backup (locationRelativePathComponentsCount);");

			ExecuteSqlCommand("PRAGMA user_version=1;");

			return true;
		}

		public void Start()
		{
			OpenDb();
		}



		public bool IsLatest(Backup backup)
		{
			// Grouping by path with date = max(date) yields the newest row for this path. A path
			// with no history returns no rows, and IsLatest is then false.
			var query = new Query("Backup").Where("path", backup.Path).GroupBy("path").HavingRaw(" date = max(date)");
			var sqlResult = compiler.Compile(query);

			var result = db.Query<Backup>(sqlResult.Sql, sqlResult.Bindings.ToArray());

			// Only the body is compared, so a snapshot whose text matches the newest stored one
			// counts as latest whatever its date.
			return result.Count > 0 && result[0].Body == backup.Body;
		}

		public bool AddBackup(Backup bk)
		{
			try
			{


				if (!IsLatest(bk))
				{
					db.Insert(bk);
				}

                // Thinning runs even when nothing was inserted, and an exception thrown here also
                // makes the method return false.
                OptimizeBackups(bk.Path);
				return true;
			}
			catch (Exception)
			{

				return false;
			}





		}



		public AsyncObservableCollection<Backup> GetBackupsForPath(string path)
		{
			var result = new AsyncObservableCollection<Backup>();

			try
			{
				var query = new Query("Backup").Where("path", path).OrderByDesc("date");
				var sqlResult = compiler.Compile(query);

				var list = db.Query<Backup>(sqlResult.Sql, sqlResult.Bindings.ToArray());

				foreach (var b in list)
				{
					result.Add(b);
				}
			}
			catch (Exception e)
			{
				System.Windows.MessageBox.Show(e.ToString());
			}

			return result;
		}

		public AsyncObservableCollection<Backup> GetBackupsForLocation(string path)
		{
			var result = new AsyncObservableCollection<Backup>();

			// The trailing separator is normalised so the prefix matches only entries inside the
			// folder. For "C:\Docs" or "C:\Docs\" the prefix is "C:\Docs\", which matches
			// "C:\Docs\sub\a.md" but not "C:\Docs2\a.md". Only the newest row per path is
			// returned, and exceptions here reach the caller.
			var query = new Query("Backup").WhereStarts("path", path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar).OrderByDesc("path").GroupBy("path").HavingRaw(" date = max(date)");
			var sqlResult = compiler.Compile(query);

			var list = db.Query<Backup>(sqlResult.Sql, sqlResult.Bindings.ToArray());

			foreach (var b in list)
			{
				// Location gets the argument exactly as passed, not the normalised prefix.
				b.Location = path;
				result.Add(b);
			}



			return result;
		}

		public void AddBackups(List<Backup> newBackups)
		{
			foreach (var b in newBackups)
			{
				AddBackup(b);
			}
		}

		string lastPath = "";
        string lastText = "";
		public void OnTimer(string path, string text)
		{
            // Repeated identical ticks return early. The remembered pair changes only after a
            // successful add, so a failed add is tried again on the next tick.
            if (path == this.lastPath && text == this.lastText)
            {
                return;
            }
			var b = new Backup(path, text);
			if (AddBackup(b))
			{
				lastPath = path;
                lastText = text;
			}
		}

		public void RemoveBackups(List<Backup> backups)
		{
			foreach (var b in backups)
			{
				try
				{

					// A failure on one backup is ignored and the loop goes on with the rest.
					var query = new Query("Backup").Where("identifier", b.Identifier).AsDelete();
					var sql = compiler.Compile(query);
					db.Execute(sql.Sql, sql.Bindings.ToArray());
				}
				catch (Exception)
				{

				}
			}
		}

		/// <summary>
		/// Expects the list newest first. The first entry is the reference and is never removed,
		/// and the loop stops before the last entry, so the oldest is kept too. Every other entry
		/// is kept only if it is far enough from the last kept one: under 24 hours old it needs a
		/// gap over 59 minutes, under 31 days over 23 hours, and older over 6 days. Example at
		/// 12:00 with entries 12:00, 11:30, 10:50 and one more: 11:30 is 30 minutes from 12:00 and
		/// is removed, while 10:50 is 70 minutes away and is kept. Fewer than three entries remove
		/// nothing.
		/// </summary>
		public List<Backup> OptimizeList(List<Backup> existingBackups)
		{
			var backupsToRemove = new List<Backup>();
			// Age bands are measured from the local time now, while gaps are measured from
			// lastDate, the most recently kept backup.
			var currentDate = DateTime.Now;

			if (existingBackups.Count > 1)
			{
				var lastDate = existingBackups[0].Date;
				for (int i = 1; i < existingBackups.Count - 1; ++i)
				{
					var backup = existingBackups[i];

					if (currentDate.Subtract(backup.Date).TotalHours < 24)
					{
						if (lastDate.Subtract(backup.Date).TotalMinutes > 59)
						{
							lastDate = backup.Date;
						}
						else
						{
							backupsToRemove.Add(backup);
						}

					}
					else if (currentDate.Subtract(backup.Date).TotalDays < 31)
					{
						if (lastDate.Subtract(backup.Date).TotalHours > 23)
						{
							lastDate = backup.Date;
						}
						else
						{
							backupsToRemove.Add(backup);
						}
					}
					else
					{
						if (lastDate.Subtract(backup.Date).TotalDays > 6)
						{
							lastDate = backup.Date;
						}
						else
						{
							backupsToRemove.Add(backup);
						}
					}


				}
			}

			return backupsToRemove;
		}

		void OptimizeBackups(string path)
		{
			// The descending order is what lets OptimizeList treat the first row as the newest.
			var existingBackups = db.Query<Backup>("SELECT * FROM Backup WHERE path = ? ORDER BY date desc;", path);
			var backupsToRemove = this.OptimizeList(existingBackups);
			RemoveBackups(backupsToRemove);
		}
	}
}
