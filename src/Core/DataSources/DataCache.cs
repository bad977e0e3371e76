using System;
using System.Threading.Tasks;

using SQLite;

namespace quanerel.Core.DataSources
{
	/// <summary>
	/// Cached answers of the server, one row a request. Persistent rows outlive a normal clear.
	/// </summary>
	public class DataCache
	{
		[PrimaryKey]
		public string Key { get; set; }
		public byte[] Data { get; set; }
		public bool Persistent { get; set; }
		public DateTime Stored { get; set; }

		public static DataCache Get(string key)
		{
			return MobileApp.DatabaseManager.GetConnection().Find<DataCache>(key);
		}

		public static void Set(string key, byte[] data, bool persistent)
		{
			MobileApp.DatabaseManager.GetConnection().InsertOrReplace(new DataCache { Key = key, Data = data, Persistent = persistent, Stored = DateTime.UtcNow });
		}

		/// <summary>
		/// Removes the cached rows; persistent ones only when includePersistent is set.
		/// </summary>
		public static async Task ClearAsync(bool includePersistent)
		{
			SQLiteAsyncConnection connection = MobileApp.DatabaseManager.GetAsyncConnection();
			try
			{
				if (includePersistent)
					await connection.DeleteAllAsync<DataCache>();
				else
					await connection.Table<DataCache>().DeleteAsync(c => !c.Persistent);
			}
			finally
			{
				await connection.CloseAsync();
			}
		}
	}
}
