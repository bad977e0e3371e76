/*
 * Builds a scrollable sign-in style screen inside the base activity's root layout. A scroll view
 * holds a relative layout with a styled logo and a styled vertical form container, which
 * subclasses fill with fields and buttons. The form container's style may supply a vertical
 * spacing value; it is kept for subclasses to use as the gap between form elements and is also
 * used as bottom padding under the content. When the screen starts, when the configuration changes
 * and when the keyboard appears, a 250 ms main-thread timeout scrolls the content down by the
 * scroller's bottom coordinate. Pressing back sends the whole task to the background instead of
 * closing the screen.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace quanerel.norreVan.Screen {

	public class AuthScreen : quanerelScreenActivity {

		protected ScrollView ContentScroller;
		protected LinearLayout FormContainer;
		/// <summary>
		/// Stays 0 unless the "AuthForm" style defines "VerticalSpacing"; RegisterScreen reads it
		/// as the top margin of its button.
		/// </summary>
		protected int FormElementSpacing;

		/// <summary>
		/// Holds the in-flight request a subclass got from the authentication manager, and is set
		/// back to null when that request's completion callback runs.
		/// </summary>
		public HttpWebRequest AuthenticationRequest = null;

		protected override void OnCreate (Bundle bundle) {
			base.OnCreate(bundle);

			ContentScroller = new ScrollView(this) {
				FocusableInTouchMode = true,
				LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent),
				OverScrollMode = OverScrollMode.Never,
				VerticalScrollBarEnabled = false
			};
			// Touching the scroller hides the keyboard, since the scroller's touches do not reach
			// the activity's OnTouchEvent; the touch is left unhandled so the scroller still scrolls.
			ContentScroller.Touch += (sender, e) => {
				if (e.Event.Action == MotionEventActions.Down) {
					HideKeyboard();
				}
				e.Handled = false;
			};
			Layout.AddView(ContentScroller);

			RelativeLayout Content = new RelativeLayout(this) {
				FocusableInTouchMode = true,
				LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent)
			};
			ContentScroller.AddView(Content);

			ImageView Logo = new ImageView(this);
			Core.MobileApp.StyleManager.ApplyStyles(Logo, "Logo AuthLogo", Content);
			Content.AddView(Logo);

			FormContainer = new LinearLayout(this);
			// The returned dictionary holds the resolved style values, which is how the spacing
			// below is read.
			Dictionary<string,object> formContainerStyles = Core.MobileApp.StyleManager.ApplyStyles(FormContainer, "AuthForm", Content);
			Content.AddView(FormContainer);
			if (formContainerStyles.ContainsKey("VerticalSpacing")) {
				// The cast assumes the style system stores this value as a boxed int; any other
				// boxed type throws InvalidCastException here.
				FormElementSpacing = (int)formContainerStyles["VerticalSpacing"];
				// The same spacing becomes bottom padding, so the last form element gets that gap
				// below it when scrolled fully down.
				Content.SetPadding(0, 0, 0, FormElementSpacing);
			}
		}

		protected override void OnStart () {
			base.OnStart();
			// The true argument makes the callback run on the main thread, which SmoothScrollTo
			// needs because it touches a view.
			SetTimeout(250, true, () => {
				ContentScroller.SmoothScrollTo(0, ContentScroller.Bottom);
			});
		}

		public override void OnBackPressed () {
			// Passing true moves the task back even when this activity is not the task root, so
			// back never returns to an earlier screen.
			MoveTaskToBack(true);
		}

		public override void OnConfigurationChanged (Android.Content.Res.Configuration configuration) {
			base.OnConfigurationChanged(configuration);
			SetTimeout(250, true, () => {
				ContentScroller.SmoothScrollTo(0, ContentScroller.Bottom);
			});
		}

		public override void OnKeyboardShown () {
			// Overrides the base hook that fires when the root layout is measured shorter than its
			// current height.
			base.OnKeyboardShown();
			SetTimeout(250, true, () => {
				ContentScroller.SmoothScrollTo(0, ContentScroller.Bottom);
			});
		}
	}
}
