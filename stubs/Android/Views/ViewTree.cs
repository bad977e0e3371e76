// Stand-in for Mono.Android: Android.Views.ViewTree, the device's helpers to print, find, tap, type into and swipe over the view tree (not an Android API).
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Views
{
	internal static partial class ViewTree
	{
		internal static void Print(View root, TextWriter w, List<View> numbered, int indent)
		{
		}

		internal static View FindByText(List<View> numbered, string text)
		{
			return null;
		}

		internal static bool Tap(View v)
		{
			return false;
		}

		internal static void SetText(View v, string text)
		{
		}

		internal static void PressEnter(View v)
		{
		}

		internal static void Swipe(View root, float x1, float x2)
		{
		}
	}
}
