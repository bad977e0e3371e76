// Stand-in for Android.App.ActivityAttribute: marks an activity class (the launcher and the configuration changes it handles).
using System;
using Android.Content.PM;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed partial class ActivityAttribute : Attribute
	{
		public bool MainLauncher { get; set; }

		public ConfigChanges ConfigurationChanges { get; set; }
	}
}
