/*
 * Base for classes that each keep one SQLite file in a fixed folder under the user's
 * application-data directory. A subclass names its file through DbFileName and builds its schema
 * in CreateDb. OpenDb opens the shared connection and calls CreateDb only when the file did not
 * exist before. compiler turns SqlKata queries into SQL for that connection.
 */
using System;
using System.IO;
using SQLite;
using SqlKata.Compilers;

namespace talnelor
{
	public class DbManagerBase : IDisposable
	{
		protected SQLiteConnection db;
		protected SqliteCompiler compiler;

		public DbManagerBase()
		{
			compiler = new SqliteCompiler();
		}
		protected virtual string DbFileName()
		{
			return "";
		}

		protected string DbPath()
		{
			return System.IO.Path.Combine(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "iA Writer"), DbFileName());
		}

		protected string ConnectionString()
		{
			return "Data Source=" + DbPath() + ";Version=3;New=False;Compress=True;";
		}


		protected virtual bool CreateDb()
		{
			return false;
		}

		protected bool ExecuteSqlCommand(string sql)
		{
			try
			{
				db.Execute(sql);
				return true;
			}
			catch (Exception)
			{
				return false;
			}

		}

		public bool OpenDb()
		{
			try
			{
				bool newDb = false;

				// Existence is checked before the connection is made, because opening the
				// connection creates the file.
				if (!File.Exists(DbPath()))
				{
					newDb = true;
				}



				Directory.CreateDirectory(Path.GetDirectoryName(DbPath()));
				db = new SQLiteConnection(DbPath());
				
				 // A call on a locked database waits up to 500 ms before it fails.
				 db.BusyTimeout = new TimeSpan(0, 0, 0, 0, 500);

				if (newDb)
				{
					CreateDb();
				}

				return true;
			}
			catch (Exception e)
			{
				System.Windows.MessageBox.Show(e.ToString());
			}

			return false;
		}

		

		public void CloseDb()
		{
			
		}

		public void Dispose()
		{
			db?.Close();
			db?.Dispose();
		}
	}
}
