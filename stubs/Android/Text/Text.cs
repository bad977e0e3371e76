// Stand-in for Mono.Android: Android.Text (InputTypes, TextUtils).
using System;

namespace Android.Text
{
	/// <summary>
	/// Only some of Android's input type flags are defined, each with Android's value.
	/// </summary>
	[Flags]
	public enum InputTypes
	{
		Null = 0,
		ClassText = 1,
		ClassNumber = 2,
		TextVariationPassword = 128,
		TextFlagCapCharacters = 4096,
		TextFlagAutoCorrect = 32768,
		TextFlagMultiLine = 131072,
		TextFlagNoSuggestions = 524288,
	}

	public static partial class TextUtils
	{
		public sealed partial class TruncateAt : Java.Lang.Object
		{
			readonly string name;

			TruncateAt(string name)
			{
				this.name = name;
			}

			public static readonly TruncateAt Start = new TruncateAt("START");
			public static readonly TruncateAt Middle = new TruncateAt("MIDDLE");
			public static readonly TruncateAt End = new TruncateAt("END");
			public static readonly TruncateAt Marquee = new TruncateAt("MARQUEE");

			public override string ToString()
			{
				return name;
			}
		}
	}
}
