// Stand-in for Android.Views.LayoutInflater: handed to Fragment.OnCreateView (the app builds its views in code and never inflates XML).
using System;
using Android.Content;

namespace Android.Views
{
	public partial class LayoutInflater : Java.Lang.Object
	{
		internal LayoutInflater(Context context)
		{
			Context = context;
		}

		public Context Context { get; private set; }
	}
}
