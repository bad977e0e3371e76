// Stand-in for Android.Net.Uri: a parsed URI string carried by view intents.
using System;

namespace Android.Net
{
	public abstract partial class Uri : Java.Lang.Object
	{
		public static Uri Parse(string uriString)
		{
			if (uriString == null)
				throw new ArgumentNullException("uriString");
			return new StringUri(uriString);
		}

		sealed class StringUri : Uri
		{
			readonly string text;

			public StringUri(string text)
			{
				this.text = text;
			}

			public override string ToString()
			{
				return text;
			}
		}
	}
}
