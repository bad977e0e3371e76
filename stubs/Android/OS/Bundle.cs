// Stand-in for Android.OS.Bundle: a string-keyed map of values carried by intents and saved state.
using System;
using System.Collections.Generic;

namespace Android.OS
{
	public sealed partial class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public Bundle()
		{
		}

		public Bundle(Bundle b)
		{
			if (b != null)
				PutAll(b);
		}

		public bool ContainsKey(string key)
		{
			return key != null && values.ContainsKey(key);
		}

		internal void PutAll(Bundle bundle)
		{
			foreach (KeyValuePair<string, object> pair in bundle.values)
				values[pair.Key] = pair.Value;
		}

		public void PutString(string key, string value)
		{
			values[key] = value;
		}

		public string GetString(string key)
		{
			object value;
			return values.TryGetValue(key, out value) ? value as string : null;
		}
	}

	/// <summary>A window token (View.WindowToken) handed back to the input method manager.</summary>
	public partial interface IBinder
	{
	}
}
