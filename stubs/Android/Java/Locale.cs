// Stand-in for Java.Util.Locale: a language and country code pair.
using System;

namespace Java.Util
{
	public sealed partial class Locale : Java.Lang.Object
	{
		public Locale(string language, string country)
		{
			// Null codes become empty here, whereas Java's Locale throws NullPointerException.
			Language = (language ?? "").ToLowerInvariant();
			Country = (country ?? "").ToUpperInvariant();
		}

		public string Language { get; private set; }

		public string Country { get; private set; }

		public override string ToString()
		{
			return Country == "" ? Language : Language + "_" + Country;
		}
	}
}
