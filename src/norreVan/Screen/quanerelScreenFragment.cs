/*
 * A Fragment whose view is a transparent, full-size RelativeLayout. OnCreate builds that layout
 * and OnCreateView returns it; the layout passes every touch to the host activity before normal
 * dispatch. Most public methods (keyboard, alerts and pickers, loading and instruction overlays)
 * pass straight through to the host quanerelScreenActivity. Their shorter overloads fill in
 * animated = true or a null button text. Timers and thread changes go through a
 * quanerelScreenUtilities bound to the same activity. OnCreate must run before any of these
 * methods, because it sets the activity, the utilities and the layout they use.
 */
using System;
using System.Linq;
using System.Threading;
using System.Timers;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Views.InputMethods;
using Android.Text.Method;

using Newtonsoft.Json.Linq;

using quanerel.Core;
using quanerel.norreVan;
using quanerel.norreVan.Widget;

namespace quanerel.norreVan.Screen {
	public class quanerelScreenFragment:Fragment {
		/// <summary>
		/// Root view handed back from OnCreateView; ShowScreenLoading adds its indicator into it.
		/// </summary>
		public quanerelScreenFragmentLayout Layout;
		private quanerelScreenUtilities Utilities;
		
		protected quanerelScreenActivity quanerelActivity;
		
		private RelativeLayout LoadingIndicator;
		
		/// <summary>
		/// Raised from OnStart only while Layout has no parent.
		/// </summary>
		public event EventHandler Ready;
		public bool Created = false;
		
		public override void OnCreate(Bundle bundle) {
			base.OnCreate(bundle);
			
			// The host activity must be a quanerelScreenActivity, or this cast throws.
			quanerelActivity = (quanerelScreenActivity) Activity;
			
			Utilities = new quanerelScreenUtilities(quanerelActivity);
			
			// The id comes from the shared MobileApp.ViewIDs counter, pre-incremented, so a
			// counter at 7 gives this layout id 8 and leaves 8 for the next caller.
			Layout = new quanerelScreenFragmentLayout(quanerelActivity) {
				Id = ++MobileApp.ViewIDs,
				LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent)
			};
			Layout.SetBackgroundColor(Color.Transparent);
			
			Created = true;
		}
		
		public override View OnCreateView(LayoutInflater inflater, ViewGroup viewGroup, Bundle bundle) {
			return Layout;
		}
		
		public override void OnStart() {
			base.OnStart();
			
			// Once Layout has been attached to a parent, later starts do not raise Ready; having
			// no subscribers also skips it.
			if(Layout.Parent == null && Ready != null) {
				Ready(this, EventArgs.Empty);
			}
		}
		
		public override void OnLowMemory() {
			base.OnLowMemory();
		}

		public class quanerelScreenFragmentLayout:RelativeLayout {
			protected quanerelScreenActivity quanerelActivity;
			
			public quanerelScreenFragmentLayout(quanerelScreenActivity activity):base(activity) {
				quanerelActivity = activity;
			}
			
			public override bool DispatchTouchEvent(MotionEvent touch) {
				// The activity sees each touch first, but its result is ignored; only the base
				// dispatch decides whether the touch is consumed.
				quanerelActivity.OnTouchEvent(touch);
				
				return base.DispatchTouchEvent(touch);
			}
		}
		
		//Events
		public virtual void NavigationCountsLoaded(JObject counts) {}
		
		//Keyboards
		public void HideKeyboard() {
			quanerelActivity.HideKeyboard();
		}
		
		public void ShowKeyboard(EditText textField) {
			quanerelActivity.ShowKeyboard(textField);
		}
		
		//Alerts
		public void Alert(string messageText, string titleText, Action callback) {
			quanerelActivity.Alert(messageText, titleText, callback);
		}
		
		public void Confirm(string messageText, string titleText, Action<bool> callback) {
			quanerelActivity.Confirm(messageText, titleText, callback);
		}

		public void Prompt(PromptDialog.PromptDialogFieldType fieldType, string messageText, string titleText, string fieldValue, Action<bool, string> callback) {
			quanerelActivity.Prompt(fieldType, messageText, titleText, fieldValue, callback);
		}

		public void Select(JArray options, string titleText, string selectedValue, Action<bool, string, string> callback) {
			quanerelActivity.Select(options, titleText, selectedValue, callback);
		}

		public void Action(JArray actions, string titleText, Action<bool, string, string> callback) {
			quanerelActivity.Action(actions, titleText, callback);
		}

		public void DatePicker(string currentDate, string minimumDate, string maximumDate, string dateFormat, string titleText, Action<bool, string> callback) {
			quanerelActivity.DatePicker(currentDate, minimumDate, maximumDate, dateFormat, titleText, callback);
		}
		
		//Initial Loading
		public virtual void ShowScreenLoading() {
			// The indicator is built once, on first call, and reused on later calls.
			if(LoadingIndicator == null) {
				LoadingIndicator = new RelativeLayout(Activity);
				MobileApp.StyleManager.ApplyStyles(LoadingIndicator, "ScreenLoadingIndicatorContainer", Layout);
				Layout.AddView(LoadingIndicator);
				
				View BackgroundView = new View(Activity);
				MobileApp.StyleManager.ApplyStyles(BackgroundView, "ScreenLoadingIndicatorBackground", LoadingIndicator);
				LoadingIndicator.AddView(BackgroundView);
				
				ProgressBar Spinner = new ProgressBar(Activity);
				Spinner.Indeterminate = true;
				MobileApp.StyleManager.ApplyStyles(Spinner, "LoadingIndicator ScreenLoadingIndicator", LoadingIndicator);
				LoadingIndicator.AddView(Spinner);
			}
			
			LoadingIndicator.Visibility = ViewStates.Visible;
			// BringToFront keeps the indicator above any views added to Layout after it was
			// created.
			LoadingIndicator.BringToFront();
		}
		
		public virtual void HideScreenLoading() {
			if(LoadingIndicator != null) {
				// The indicator is set to Gone rather than removed, so the next ShowScreenLoading
				// reuses it; calling this before any Show does nothing.
				LoadingIndicator.Visibility = ViewStates.Gone;
			}
		}

		//Loading Overlay
		public void ShowLoadingOverlay(string labelText) {
			// Short overload: always animates.
			quanerelActivity.ShowLoadingOverlay(labelText, true);
		}
		
		public void ShowLoadingOverlay(string labelText, bool animated) {
			quanerelActivity.ShowLoadingOverlay(labelText, animated);
		}
		
		public void HideLoadingOverlay() {
			quanerelActivity.HideLoadingOverlay(true);
		}
		
		public void HideLoadingOverlay(bool animated) {
			quanerelActivity.HideLoadingOverlay(animated);
		}
		
		//Instruction Overlay
		public void ShowInstructionOverlay(string labelText) {
			// Overloads without a button text pass null for it; overloads without a flag pass
			// animated = true.
			quanerelActivity.ShowInstructionOverlay(labelText, null, true);
		}
		
		public void ShowInstructionOverlay(string labelText, bool animated) {
			quanerelActivity.ShowInstructionOverlay(labelText, null, animated);
		}
		
		public void ShowInstructionOverlay(string labelText, string buttonText) {
			quanerelActivity.ShowInstructionOverlay(labelText, buttonText, true);
		}
		
		public void ShowInstructionOverlay(string labelText, string buttonText, bool animated) {
			quanerelActivity.ShowInstructionOverlay(labelText, buttonText, animated);
		}
		
		public void HideInstructionOverlay() {
			quanerelActivity.HideInstructionOverlay(true);
		}
		
		public void HideInstructionOverlay(bool animated) {
			quanerelActivity.HideInstructionOverlay(animated);
		}
		
		//Other overlays
		public bool OverlayShowing() {
			return quanerelActivity.OverlayShowing();
		}

		//Timing utilities
		public System.Timers.Timer SetTimeout(int timeout, Action callback) {
			// Without a mainThread flag the callback runs on the timer's thread, not the UI
			// thread.
			return Utilities.SetTimeout(timeout, false, callback);
		}
		
		public System.Timers.Timer SetTimeout(int timeout, bool mainThread, Action callback) {
			return Utilities.SetTimeout(timeout, mainThread, callback);
		}
		
		public System.Timers.Timer SetInterval(int timeout, Action callback) {
			return Utilities.SetInterval(timeout, false, callback);
		}
		
		public System.Timers.Timer SetInterval(int timeout, bool mainThread, Action callback) {
			return Utilities.SetInterval(timeout, mainThread, callback);
		}
		
		public void RunOnMainThread(Action action) {
			Utilities.RunOnMainThread(action);
		}
		
		/// <summary>
		/// Starts a new thread only when called from managed thread 1; otherwise the action runs
		/// inline, see quanerelScreenUtilities.
		/// </summary>
		public void RunOnBackgroundThread(Action action) {
			Utilities.RunOnBackgroundThread(action);
		}
	}
}
