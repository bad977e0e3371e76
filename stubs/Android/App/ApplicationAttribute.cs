// Stand-in for Android.App.ApplicationAttribute: marks the app's Application class (the one the device creates first).
using System;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
	public sealed partial class ApplicationAttribute : Attribute
	{
	}
}
