/*
 * Full-screen overlay layers added to a screen activity's layout. They start hidden and fade in or
 * out over CoreGlobals.OverlayToggleDuration seconds. The base overlay holds a transparency view
 * that consumes touches, so views underneath get no taps while it is visible. The loading subclass
 * adds a spinner with a label. The instruction subclass adds text and a close button. Both
 * subclasses show themselves as soon as they are constructed. The Showing flag makes repeated Show
 * or Hide calls do nothing.
 */
using System;

using quanerel.norreVan.Screen;
using quanerel.Core;
using static quanerel.Core.MobileApp;

using Android.App;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

namespace quanerel.norreVan.Widget
{
	public class Overlay : RelativeLayout
	{
		public View Transparency;
		public Boolean Showing;

		public Overlay(quanerelScreenActivity activity)
			: base(activity)
		{
			// The overlay starts Gone with alpha 0 and is added to the activity's layout at the
			// end of the constructor, so it is in the view tree from the moment it is created.
			LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			Visibility = ViewStates.Gone;
			Alpha = 0;
			
			Transparency = new View(Context);
			StyleManager.ApplyStyles(Transparency, "OverlayTransparency", this);
			Transparency.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			AddView(Transparency);
			// Marks every touch on the backdrop as handled, so the touch does not pass through to
			// the screen below.
			Transparency.Touch += (sender, e) => {
				e.Handled = true;
			};

			activity.Layout.AddView(this);
		}

		public void Show()
		{
			Show(true);
		}

		public void Show( Boolean animated )
		{
			if( !Showing ) {
				// Raises the overlay above any views added to the layout after it.
				BringToFront();

				Visibility = ViewStates.Invisible;
				Alpha = 1;

				if( animated ) {
					AlphaAnimation a = new AlphaAnimation(0, 1);
					// The duration is given in seconds and converted to milliseconds. For example,
					// 0.3 becomes 300.
					a.Duration = (long)(CoreGlobals.OverlayToggleDuration * 1000);
					a.AnimationEnd += (sender, e) => {
						this.Visibility = ViewStates.Visible;
					};
					this.StartAnimation(a);
					// The overlay is made visible right after the fade starts, so the animation is
					// drawn. AnimationEnd sets the same state again.
					this.Visibility = ViewStates.Visible;
				} else {
					this.Visibility = ViewStates.Visible;
				}

				Showing = true;
			}
		}

		public void Hide()
		{
			Hide(true);
		}

		/// <summary>
		/// When animated, Showing becomes false as soon as the fade starts, but the view turns Gone
		/// only when the animation ends.
		/// </summary>
		public void Hide( Boolean animated )
		{
			if( Showing ) {
				BringToFront();

				Visibility = ViewStates.Visible;
				Alpha = 1;

				if( animated ) {
					AlphaAnimation a = new AlphaAnimation(1, 0);
					a.Duration = (long)(CoreGlobals.OverlayToggleDuration * 1000);
					a.AnimationEnd += (sender, e) => {
						this.Visibility = ViewStates.Gone;
					};
					this.StartAnimation(a);
				} else {
					this.Alpha = 0;

					Showing = false;

					this.Visibility = ViewStates.Gone;
				}
			
				Showing = false;
			}
		}
	}

	public class LoadingOverlay : Overlay
	{
		public ProgressBar Spinner;
		public TextView Label;

		/// <summary>
		/// Field initializers run before the constructor body, so this localized default is ready
		/// when the label is created.
		/// </summary>
		private String DefaultLabelText = LanguageManager.Get("Please Wait");

		public LoadingOverlay(quanerelScreenActivity activity)
			: this(activity, null)
		{
		}

		public LoadingOverlay(quanerelScreenActivity activity, String labelText)
			: base(activity)
		{
			// An inner container for the spinner and label, laid over the base overlay's
			// transparency view.
			RelativeLayout Content = new RelativeLayout(activity);
			StyleManager.ApplyStyles(Content, "LoadingOverlayContent", this);
			AddView(Content);

			Spinner = new ProgressBar(activity);
			Spinner.Indeterminate = true;
			StyleManager.ApplyStyles(Spinner, "LoadingIndicator LoadingOverlayIndicator", Content);
			Content.AddView(Spinner);

			Label = new TextView(activity);
			Label.Text = labelText == null ? DefaultLabelText : labelText;
			StyleManager.ApplyStyles(Label, "OverlayText LoadingOverlayText", Content);
			Content.AddView(Label);

			// The loading overlay fades in as soon as it is created. The caller hides it when the
			// work is done.
			Show();
		}

		public void SetLabelText( String labelText )
		{
			Label.Text = labelText;
		}
	}

	public class InstructionOverlay : Overlay
	{
		public Button CloseButton;
		public TextView Label;

		private String DefaultLabelText = LanguageManager.Get("Instructions");
		private String DefaultButtonText = LanguageManager.Get("OK");

		public InstructionOverlay(quanerelScreenActivity activity)
			: this(activity, null, null)
		{
		}

		public InstructionOverlay(quanerelScreenActivity activity, String labelText)
			: this(activity, labelText, null)
		{
		}

		public InstructionOverlay(quanerelScreenActivity activity, String labelText, String buttonText)
			: base(activity)
		{
			Label = new TextView(activity);
			Label.Text = labelText == null ? DefaultLabelText : labelText;
			StyleManager.ApplyStyles(Label, "OverlayText InstructionOverlayText", this);
			AddView(Label);

			CloseButton = new Button(activity);
			CloseButton.Text = buttonText == null ? DefaultButtonText : buttonText;
			StyleManager.ApplyStyles(CloseButton, "Button OverlayButton InstructionOverlayButton", this);
			AddView(CloseButton);
			// Closing fades the overlay out. The overlay stays attached to the layout, so Show can
			// bring it back.
			CloseButton.Click += (sender, e) => {
				Hide();
			};

			Show();
		}

		/// <summary>
		/// Passing null restores the localized default text.
		/// </summary>
		public void SetLabelText( String labelText )
		{
			Label.Text = labelText == null ? DefaultLabelText : labelText;
		}

		public void SetButtonText( String buttonText )
		{
			// Passing null restores the localized default button text.
			CloseButton.Text = buttonText == null ? DefaultButtonText : buttonText;
		}
	}
}
