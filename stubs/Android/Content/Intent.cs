// Stand-in for Android.Content.Intent: an explicit intent names an activity class; an implicit one an action and data Uri.
using System;
using Android.OS;

namespace Android.Content
{
	public partial class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";

		Bundle extras;

		public Intent(Context packageContext, Type type)
		{
			SetClass(packageContext, type);
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public string Action { get; set; }

		public Android.Net.Uri Data { get; set; }

		/// <summary>The activity class an explicit intent names.</summary>
		internal Type ComponentType { get; private set; }

		public Bundle Extras
		{
			get { return extras == null ? null : new Bundle(extras); }
		}

		public Intent SetClass(Context packageContext, Type type)
		{
			ComponentType = type;
			return this;
		}

		public Intent PutExtras(Bundle bundle)
		{
			if (bundle == null)
				return this;
			if (extras == null)
				extras = new Bundle();
			extras.PutAll(bundle);
			return this;
		}

		public override string ToString()
		{
			if (ComponentType != null)
				return "Intent { cmp=" + ComponentType.FullName + " }";
			return "Intent { act=" + Action + (Data != null ? " dat=" + Data : "") + " }";
		}
	}
}
