// Stand-in for Android.App.DialogFragment: a fragment that shows its view in a Dialog. Show adds it through a
// transaction; the dialog is made before OnCreateView, gets the view as its content and is shown in OnStart.
using System;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public partial class DialogFragment : Fragment
	{
		public DialogFragment()
		{
		}

		public Dialog Dialog { get; private set; }

		public void Show(FragmentManager manager, string tag)
		{
			manager.BeginTransaction().Add(this, tag).Commit();
		}

		public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			return new Dialog(Activity);
		}

		public override void OnStart()
		{
			base.OnStart();
			if (Dialog != null)
				Dialog.Show();
		}

		public override void OnStop()
		{
			base.OnStop();
			if (Dialog != null)
				Dialog.Hide();
		}

		internal override void PerformBeforeCreateView()
		{
			Dialog = OnCreateDialog(null);
		}

		internal override void PerformAfterActivityCreated()
		{
			if (Dialog == null)
				return;
			if (View != null)
			{
				if (View.Parent != null)
					throw new InvalidOperationException("DialogFragment can not be attached to a container view");
				Dialog.SetContentView(View);
			}
			Dialog.OwnerActivity = Activity;
			Dialog.Dismissed += OnDialogDismissed;
		}

		internal override void PerformAfterDestroy()
		{
			if (Dialog != null)
			{
				Dialog.Dismissed -= OnDialogDismissed;
				Dialog.DismissWindow();
				Dialog = null;
			}
		}

		/// <summary>The dialog went away (cancelled with Back): the fragment is removed, as Android's onDismiss does.</summary>
		void OnDialogDismissed()
		{
			if (FragmentManager != null)
				FragmentManager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
		}
	}
}
