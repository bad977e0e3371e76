/*
 * Opens one SQLite connection to quanerel.db in the library folder and caches it, creating the
 * Properties and DataCache tables when that connection is first made. The constructor does this
 * right away, so the tables exist before any async connection is opened.
 */
using System.IO;

using quanerel.Core.DataSources;
using quanerel.Core.Utilities;

using SQLite;

namespace quanerel.Core.Managers
{
	public class DatabaseManager
	{
		private SQLiteConnection connection;

		private readonly string Database = "quanerel.db";

		public DatabaseManager()
		{
			Initialize();
		}

		public void Initialize()
		{
			// get database connection which will initialize the database and tables
			this.GetConnection();
		}

		public void Dispose()
		{
			// close the connection
			if (connection != null)
			{
				connection.Commit();
				connection.Close();
			}
		}

		public SQLiteConnection GetConnection()
		{
			// The connection is built only once and then reused by every later caller.
			if (connection == null)
			{
				connection = new SQLiteConnection(Path.Combine(FileUtilities.Library, Database));
				connection.CreateTable<Properties>();
				connection.CreateTable<DataCache>();
			}
			
			return connection;
		}

		public SQLiteAsyncConnection GetAsyncConnection()
		{
			// Each call builds a new async connection to the same file, and it creates no tables.
			return new SQLiteAsyncConnection(Path.Combine(FileUtilities.Library, Database));
		}
	}
}
