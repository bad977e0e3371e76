/*
 * Registers the device with an access code. It adds an upper-case, no-suggestion text field and a
 * register button to the inherited form; releasing Enter in the field or tapping the button runs
 * the same registration step. That step rejects a blank code, hides the keyboard, shows a loading
 * overlay and calls the authentication manager from a background thread, keeping the returned
 * request until its callback runs. The callback moves to the main thread, where a failure shows
 * the message, removes the overlay and empties the field, and a success shows a done label for 500
 * ms, then has the home screen show login and closes this screen.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Newtonsoft.Json.Linq;
using quanerel.Core;

namespace quanerel.norreVan.Screen {

	/// <summary>
	/// Listing these changes makes Android call OnConfigurationChanged instead of recreating the
	/// activity on rotation or keyboard changes, so the form, the typed code and any pending
	/// request survive them.
	/// </summary>
	[Activity(ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.ScreenSize)]
	public class RegisterScreen : AuthScreen {

		private EditText AccessCodeField;

		public RegisterScreen () {
			// The base class reads this code and text in OnPostCreate to show the help overlay
			// once; setting them in the constructor makes them available before that.
			HelpPropertyCode = "REGISTER HELP SHOWN";
			HelpPropertyText =  MobileApp.LanguageManager.Get("register.help");
		}

		protected override void OnCreate (Android.OS.Bundle bundle) {
			base.OnCreate(bundle);

			AccessCodeField = new EditText(this) {
				InputType = InputTypes.ClassText | InputTypes.TextFlagCapCharacters | InputTypes.TextFlagNoSuggestions,
				ImeOptions = ImeAction.Next,
				Hint = MobileApp.LanguageManager.Get("register.accessCode")
			};
			MobileApp.StyleManager.ApplyStyles(AccessCodeField, "Field AuthItem AuthField", FormContainer);
			FormContainer.AddView(AccessCodeField);

			Button RegisterButton = new Button(this) {
				Text = MobileApp.LanguageManager.Get("register.register")
			};
			// The gap above the button comes from FormElementSpacing, which is 0 when the form
			// style has no "VerticalSpacing".
			MobileApp.StyleManager.ApplyStyles(RegisterButton, "Button AuthItem AuthButton", FormContainer);
			((LinearLayout.LayoutParams)RegisterButton.LayoutParameters).TopMargin = FormElementSpacing;
			FormContainer.AddView(RegisterButton);

			// Register Events
			AccessCodeField.KeyPress += (sender, e) => {
				// Acting only on the key-up event makes one Enter press call Register once; every
				// other key event, including Enter's key-down, is left unhandled so normal typing
				// still works.
				if (e.Event.Action == KeyEventActions.Up && e.KeyCode == Keycode.Enter) {
					Register();
					e.Handled = true;
				} else {
					e.Handled = false;
				}
			};
			RegisterButton.Click += (sender, e) => {
				Register();
			};
		}

		private void Register () {
			// Ensure an access code was entered
			if (AccessCodeField.Text.Trim() == "") {
				Alert(MobileApp.LanguageManager.Get("register.validationError"), MobileApp.LanguageManager.Get("Error"), null);
				return;
			}

			// Show a loading indicator
			HideKeyboard();
			ShowLoadingOverlay(MobileApp.LanguageManager.Get("register.pleaseWait"));

			// The text is read here on the main thread, before the background work starts, because
			// Android views must be read on the UI thread.
			string accessCode = AccessCodeField.Text;

			RunOnBackgroundThread(() => {
				AuthenticationRequest = MobileApp.AuthenticationManager.Register(accessCode, (success, message) => {
					// Cleared as soon as the request finishes, so the field only ever refers to a
					// request that is still pending.
					AuthenticationRequest = null;
					// The callback may arrive off the UI thread, so every view change below is
					// posted to the main thread.
					RunOnMainThread(() => {
						if (!success) {
							Alert(message, MobileApp.LanguageManager.Get("Error"), null);
							HideLoadingOverlay();
							// On failure the field is emptied so the user retypes the whole code.
							AccessCodeField.Text = "";
							return;
						}
						System.Console.WriteLine("Registration Successful");
						ShowLoadingOverlay(MobileApp.LanguageManager.Get("Done"));
						// The 500 ms delay keeps the done label visible before the login is shown;
						// Finish then removes this screen so back cannot return to it.
						SetTimeout(500, true, () => {
							HomeScreen.Instance.ShowLogin();
							Finish();
						});
					});
				});
			});
		}
	}
}
