/*
 * Builds a login form inside the inherited form container and sends the entered credentials to the
 * app's authentication manager. The form holds username and password fields, a remember-me
 * checkbox, a login button and a hidden forgot-password link. The username is prefilled from the
 * stored "USERNAME" property, and the checkbox starts checked when that value is non-empty. Enter
 * in the username field moves to the password field. Enter in the password field, or a tap on the
 * button, calls Login. Login authenticates on a background thread, then returns to the UI thread
 * to show an error, or to notify the home screen and close.
 */
using System;
using System.Text;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Webkit;
using Android.Text;
using Android.Util;
using Android.Graphics;
using Android.Content.Res;
using Android.Text.Method;
using Android.Database.Sqlite;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;

using quanerel.Core;
using quanerel.norreVan;
using quanerel.norreVan.Widget;

namespace quanerel.norreVan.Screen {
	[Activity(ConfigurationChanges=ConfigChanges.Keyboard
		| ConfigChanges.KeyboardHidden
		| ConfigChanges.Orientation
		| ConfigChanges.ScreenLayout
		| ConfigChanges.ScreenSize)]
	public class LoginScreen:AuthScreen {
		/// <summary>
		/// Read from the launching intent's "PostLoadAlert" extra; when it is set, it is shown as
		/// an alert at the end of OnCreate, after the form is built.
		/// </summary>
		public string PostLoadAlert;
		
		private EditText UsernameField;
		private EditText PasswordField;
		private Checkbox RememberMe;
		
		protected override void OnCreate(Bundle bundle) {
			base.OnCreate(bundle);
			
			if(Intent != null && Intent.Extras != null && Intent.Extras.ContainsKey("PostLoadAlert")) {
				PostLoadAlert = Intent.Extras.GetString("PostLoadAlert");
			}

			UsernameField = new EditText(this) {
				InputType = InputTypes.ClassText | InputTypes.TextFlagNoSuggestions,
				ImeOptions = ImeAction.Next,
				Hint = MobileApp.LanguageManager.Get("login.username"),
				Text = Core.DataSources.Properties.GetString("USERNAME", "")
			};
			MobileApp.StyleManager.ApplyStyles(UsernameField, "Field AuthItem AuthField", FormContainer);
			FormContainer.AddView(UsernameField);
			
			PasswordField = new EditText(this) {
				InputType = InputTypes.ClassText | InputTypes.TextVariationPassword,
				ImeOptions = ImeAction.Go,
				Hint = MobileApp.LanguageManager.Get("login.password")
			};
			// The cast below expects ApplyStyles to have given the field
			// LinearLayout.LayoutParams, so that its top margin can be set to the spacing between
			// form elements.
			MobileApp.StyleManager.ApplyStyles(PasswordField, "Field AuthItem AuthField", FormContainer);
			((LinearLayout.LayoutParams)PasswordField.LayoutParameters).TopMargin = FormElementSpacing;
			FormContainer.AddView(PasswordField);
			
			// Starts checked only when a stored username was prefilled: a stored value of ""
			// leaves it unchecked, while any saved name checks it.
			RememberMe = new Checkbox(this) {
				Text = MobileApp.LanguageManager.Get("login.rememberMe"),
				Styles = "Checkbox AuthCheckbox",
				Checked = UsernameField.Text != ""
			};
			// The custom Checkbox builds its own view against the container, which gives it layout
			// parameters before the margin is set and it is added.
			RememberMe.Render(FormContainer);
			((LinearLayout.LayoutParams)RememberMe.LayoutParameters).TopMargin = FormElementSpacing;
			FormContainer.AddView(RememberMe);
			
			Button LoginButton = new Button(this) {
				Text = MobileApp.LanguageManager.Get("login.logIn")
			};
			MobileApp.StyleManager.ApplyStyles(LoginButton, "Button AuthItem AuthButton", FormContainer);
			((LinearLayout.LayoutParams)LoginButton.LayoutParameters).TopMargin = FormElementSpacing;
			FormContainer.AddView(LoginButton);
			
			Widget.TextView ForgotPasswordLink = new Widget.TextView(this) {
				Text = MobileApp.LanguageManager.Get("login.forgotPassword"),
				Visibility = ViewStates.Gone
			};
			MobileApp.StyleManager.ApplyStyles(ForgotPasswordLink, "Link AuthItem AuthLink", FormContainer);
			((LinearLayout.LayoutParams)ForgotPasswordLink.LayoutParameters).TopMargin = FormElementSpacing;
			FormContainer.AddView(ForgotPasswordLink);
			
			// Both key handlers act only on the key-up of Enter and leave every other key
			// unhandled, so normal typing still reaches the field.
			UsernameField.KeyPress += delegate(object sender, View.KeyEventArgs e) {
				if(e.Event.Action == KeyEventActions.Up && e.KeyCode == Keycode.Enter) {
					this.ShowKeyboard(PasswordField);
					
					e.Handled = true;
				} else {
					e.Handled = false;
				}
			};
			PasswordField.KeyPress += delegate(object sender, View.KeyEventArgs e) {
				if(e.Event.Action == KeyEventActions.Up && e.KeyCode == Keycode.Enter) {
					Login();
					
					e.Handled = true;
				} else {
					e.Handled = false;
				}
			};
			
			LoginButton.Click += delegate(object sender, EventArgs e) {
				Login();
			};
			
			ForgotPasswordLink.Click += delegate(object sender, EventArgs e) {
			};
			
			if(PostLoadAlert != null) {
				Alert(PostLoadAlert, null, null);
			}
		}
		
		private void Login() {
			// The check trims the values, so input made only of spaces is rejected, but the
			// untrimmed text is what gets sent.
			if(UsernameField.Text.Trim() == "" || PasswordField.Text.Trim() == "") {
				Alert(MobileApp.LanguageManager.Get("login.validationError"), MobileApp.LanguageManager.Get("Error"), null);
				return;
			}
			
			HideKeyboard();
			ShowLoadingOverlay(MobileApp.LanguageManager.Get("login.pleaseWait"));
			
			// The field text and checkbox state are copied here on the UI thread, because the
			// background delegate below must not touch the views.
			string username = UsernameField.Text;
			string password = PasswordField.Text;
			bool rememberMe = RememberMe.Checked;
			
			RunOnBackgroundThread(delegate() {
				// AuthenticationRequest holds the pending request returned by Authenticate and is
				// cleared as soon as the result callback runs.
				AuthenticationRequest = MobileApp.AuthenticationManager.Authenticate(username, password, rememberMe, delegate(bool success, string message, string authState) {
					AuthenticationRequest = null;
					
					// The result callback can arrive off the UI thread, so every view change is
					// posted through RunOnMainThread.
					RunOnMainThread(delegate() {
						if(!success) {
							Alert(message, MobileApp.LanguageManager.Get("Error"), null);
							HideLoadingOverlay();
							
							// After a failure only the password is cleared, so the user can retry
							// without retyping the username.
							PasswordField.Text = "";
						} else {
							Console.WriteLine("Log In Successful");
							
							ShowLoadingOverlay(MobileApp.LanguageManager.Get("Done"));
							// After success the overlay is relabelled, and after 500 ms on the
							// main thread the home screen is told the login finished and this
							// activity closes.
							SetTimeout(500, true, delegate() {
								HomeScreen.Instance.LoginComplete();
								Finish();
							});
						}
					});
				});
			});
		}
	}
}
