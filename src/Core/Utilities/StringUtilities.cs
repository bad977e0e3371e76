using System;

namespace quanerel.Core.Utilities
{
	public static class StringUtilities
	{
		/// <summary>
		/// A glyph code of a style sheet is the icon font's code point in hex, e.g. "e001".
		/// </summary>
		public static char ToCharGlyph(this string code)
		{
			return (char) Convert.ToInt32(code.Trim(), 16);
		}
	}
}
