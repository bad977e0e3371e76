using System.Threading.Tasks;

using SQLite;

namespace quanerel.Core.DataSources
{
	/// <summary>
	/// Named settings kept in the app's database, such as the API key and the stored username.
	/// </summary>
	public class Properties
	{
		[PrimaryKey]
		public string Key { get; set; }
		public string Value { get; set; }

		/// <summary>
		/// A property that was never set reads as "".
		/// </summary>
		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			Properties property = MobileApp.DatabaseManager.GetConnection().Find<Properties>(key);

			return property != null ? property.Value : defaultValue;
		}

		public static void Set(string key, string value)
		{
			MobileApp.DatabaseManager.GetConnection().InsertOrReplace(new Properties { Key = key, Value = value });
		}

		public static async Task SetAsync(string key, string value)
		{
			SQLiteAsyncConnection connection = MobileApp.DatabaseManager.GetAsyncConnection();
			try
			{
				await connection.InsertOrReplaceAsync(new Properties { Key = key, Value = value });
			}
			finally
			{
				await connection.CloseAsync();
			}
		}
	}
}
