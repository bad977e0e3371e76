/*
 * Base activity for the app's screens, giving them a shared root layout, keyboard tracking,
 * reusable dialogs and overlays, timers and thread helpers. The root layout's measure pass
 * compares its current height with the height it is offered to decide whether the soft keyboard is
 * up, and the KeyboardShowing setter turns changes of that flag into the OnKeyboardShown and
 * OnKeyboardHidden hooks. Each dialog and overlay is created on first use and reused afterwards;
 * dialog calls hide the keyboard, fill in a default title and attach a Dismissed handler that
 * detaches itself after running once. Timer and thread helpers delegate to a utilities object
 * built in OnCreate, so they work only after OnCreate has run. The window background comes from a
 * style image or resource colours and is reapplied on configuration changes.
 */
using System;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using quanerel.norreVan.Widget;
using AlertDialog = quanerel.norreVan.Widget.AlertDialog;
using DatePicker = quanerel.norreVan.Widget.DatePicker;

namespace quanerel.norreVan.Screen {
	public class quanerelScreenActivity : Activity {

		/// <summary>
		/// Root view of every screen; it only adds keyboard detection to a plain RelativeLayout.
		/// </summary>
		public class quanerelScreenActivityLayout : RelativeLayout {

			protected quanerelScreenActivity quanerelActivity;

			public quanerelScreenActivityLayout (quanerelScreenActivity activity) : base(activity) {
				quanerelActivity = activity;
			}

			protected override void OnMeasure (int widthMeasureSpec, int heightMeasureSpec) {
				// A shorter offered height is read as the keyboard being up: a layout 1800 px tall
				// offered 1000 px sets the flag true, and offered 1800 px or more sets it false.
				if (quanerelActivity.KeyboardShowing != (this.Height > MeasureSpec.GetSize(heightMeasureSpec))) {
					quanerelActivity.KeyboardShowing = this.Height > MeasureSpec.GetSize(heightMeasureSpec);
				}
				// The base measure must still run, or the layout would never get a measured size.
				base.OnMeasure (widthMeasureSpec, heightMeasureSpec);
			}
		}

		/// <summary>
		/// Null until OnCreate; subclasses add their views to it.
		/// </summary>
		public quanerelScreenActivityLayout Layout;
		private quanerelScreenUtilities Utilities;

		/// <summary>
		/// Name of the stored property that records whether this screen's help was shown; leaving
		/// it null disables the help overlay.
		/// </summary>
		protected string HelpPropertyCode = null;
		protected string HelpPropertyText = null;

		private RelativeLayout LoadingIndicator;
		private LoadingOverlay LoadingOverlay;
		private InstructionOverlay InstructionOverlay;
		private AlertDialog AlertDialog;
		private ConfirmDialog ConfirmDialog;
		private PromptDialog PromptDialog;
		private ComboBox SelectDialog;
		private ActionBox ActionDialog;
		private DatePicker DatePickerDialog;

		/// <summary>
		/// Set true only at the end of OnCreate, after the root layout and window background are in
		/// place.
		/// </summary>
		public bool Created = false;
		private bool keyboardShowing = false;
		public bool KeyboardShowing {
			get { return keyboardShowing; }
			set {
				// Hooks fire only on an actual change, so repeated measure passes with the same
				// result do not call them again.
				if (keyboardShowing != value) {
					keyboardShowing = value;
					if (keyboardShowing) {
						OnKeyboardShown();
					} else {
						OnKeyboardHidden();
					}
				}
			}
		}

		protected override void OnCreate (Bundle bundle) {
			base.OnCreate(bundle);

			Utilities = new quanerelScreenUtilities(this);

			// The id comes from a shared counter that is incremented before use, so each new root
			// layout gets a number not used by earlier ones.
			Layout = new quanerelScreenActivityLayout(this) {
				Id = ++Core.MobileApp.ViewIDs,
				FocusableInTouchMode = true,
				LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent)
			};
			// The root is transparent so the window background set below shows through it.
			Layout.SetBackgroundColor(Color.Transparent);

			SetContentView(Layout);
			UpdateWindowBackground();

			Created = true;
		}

		protected override void OnPostCreate (Bundle bundle) {
			base.OnPostCreate(bundle);

			// Help appears only when the global flag is on, the property is still "N" (also the
			// default when it is missing) and the text is not empty; the property is then set to
			// "Y" so later screens of the same kind skip it.
			if (Core.CoreGlobals.ShowHelp && HelpPropertyCode != null) {
				if (Core.DataSources.Properties.GetString(HelpPropertyCode, "N") == "N" && HelpPropertyText != null && HelpPropertyText != "") {
					ShowInstructionOverlay(HelpPropertyText);
					Core.DataSources.Properties.SetAsync(HelpPropertyCode, "Y");
				}
			}
		}

		public override void OnConfigurationChanged(Configuration configuration) {
			base.OnConfigurationChanged(configuration);
			UpdateWindowBackground();
		}

		public override void OnLowMemory () {
			base.OnLowMemory();
		}

		/// <summary>
		/// Any touch-down that reaches the activity hides the keyboard; returning false leaves the
		/// event unconsumed.
		/// </summary>
		public override bool OnTouchEvent (MotionEvent touch) {
			if (touch.Action == MotionEventActions.Down) {
				HideKeyboard();
			}
			return false;
		}

		public virtual void OnKeyboardShown () {}
		public virtual void OnKeyboardHidden () {}

		public virtual void UpdateWindowBackground () {
			bool windowBackgroundColorSet = false;
			if (Core.MobileApp.Initialized) {
				// The style section name is "Screen" followed by "Landscape" or "Portrait" from
				// the current orientation, and its "BackgroundImage" value is a file path.
				string backgroundImagePath = (string)Core.MobileApp.StyleManager.Get(string.Concat("Screen", (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape ? "Landscape" : "Portrait")), "BackgroundImage");
				if (backgroundImagePath != null && backgroundImagePath != "") {
					byte[] backgroundImageBytes = Core.Utilities.FileUtilities.Read(backgroundImagePath);

					// The image bytes are decoded from memory; the using block disposes the
					// drawable wrapper once the window has been given it.
					using (Drawable backgroundDrawable = Drawable.CreateFromStream(new System.IO.MemoryStream(backgroundImageBytes), null)) {
						Window.SetBackgroundDrawable(backgroundDrawable);
						windowBackgroundColorSet = true;
					}
					backgroundImageBytes = null;
				}
			}
			// Falls back to the orientation's default colour resource when the app is not
			// initialized or the style gives no image path.
			if (!windowBackgroundColorSet) {
				using (Drawable backgroundDrawable = Resources.GetDrawable(Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape ? Resource.Color.defaultLandscapeScreenBackground : Resource.Color.defaultPortraitScreenBackground)) {
					Window.SetBackgroundDrawable(backgroundDrawable);
				}
			}
		}

		public virtual void NavigationCountsLoaded (JObject counts) {}

		/// <summary>
		/// Does nothing when no view has focus; otherwise it closes the keyboard for that view's
		/// window, drops its focus and hides the cursor of a text field.
		/// </summary>
		public void HideKeyboard () {
			InputMethodManager inputMethodManager = (InputMethodManager)GetSystemService(InputMethodService);
			if (CurrentFocus != null) {
				inputMethodManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, 0);
				CurrentFocus.ClearFocus();
				if (CurrentFocus is EditText) {
					((EditText)CurrentFocus).SetCursorVisible(false);
				}
			}
		}
		public void ShowKeyboard (EditText textField) {
			textField.RequestFocus();
			InputMethodManager inputMethodManager = (InputMethodManager)GetSystemService(InputMethodService);
			// The forced toggle is issued only when the explicit show was refused, since toggling
			// after a successful show would close the keyboard again.
			if (!inputMethodManager.ShowSoftInput(textField, ShowFlags.Forced))
				inputMethodManager.ToggleSoftInput (ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
		}

		/// <summary>
		/// The dialog is built once and kept; later calls only replace its title and message. An
		/// empty or null title becomes the localized "Alert".
		/// </summary>
		public void Alert (string messageText, string titleText, Action callback) {
			HideKeyboard();
			titleText = titleText == null || titleText == "" ? Core.MobileApp.LanguageManager.Get("Alert") : titleText;
			if (AlertDialog == null) {
				AlertDialog = new AlertDialog(this) {
					Styles = "Dialog AlertDialog"
				};
				AlertDialog.RetainInstance = true;
				AlertDialog.SetTitle(titleText);
				AlertDialog.SetMessage(messageText);
			} else {
				AlertDialog.SetTitle(titleText);
				AlertDialog.SetMessage(messageText);
			}
			if (callback != null) {
				EventHandler handler = null;
				// The handler removes itself after running, so the callback runs once, on the next
				// dismissal only.
				handler = (sender, e) => {
					callback();
					AlertDialog.Dismissed -= handler;
				};
				AlertDialog.Dismissed += handler;
			}
			AlertDialog.Toggle(true);
		}

		public void Confirm (string messageText, string titleText, Action<bool> callback) {
			HideKeyboard();
			titleText = titleText == null || titleText == "" ? Core.MobileApp.LanguageManager.Get("Confirm") : titleText;
			if (ConfirmDialog == null) {
				ConfirmDialog = new ConfirmDialog(this) {
					Styles = "Dialog ConfirmDialog"
				};
				ConfirmDialog.RetainInstance = true;
				ConfirmDialog.SetTitle(titleText);
				ConfirmDialog.SetMessage(messageText);
			} else {
				ConfirmDialog.SetTitle(titleText);
				ConfirmDialog.SetMessage(messageText);
			}
			if (callback != null) {
				EventHandler handler = null;
				handler = (sender, e) => {
					// The dialog passes DialogEventArgs through the plain EventArgs parameter;
					// Confirmed tells which button closed it.
					DialogEventArgs dialogEventArgs = (DialogEventArgs)e;
					callback(dialogEventArgs.Confirmed);
					ConfirmDialog.Dismissed -= handler;
				};
				ConfirmDialog.Dismissed += handler;
			}
			ConfirmDialog.Toggle(true);
		}

		/// <summary>
		/// Unlike the other dialogs, the field type can change on reuse, so it is reassigned on
		/// every call along with title, message and initial value.
		/// </summary>
		public void Prompt (PromptDialog.PromptDialogFieldType fieldType, string messageText, string titleText, string fieldValue, Action<bool,string> callback) {
			HideKeyboard();
			titleText = titleText == null || titleText == "" ? Core.MobileApp.LanguageManager.Get("Prompt") : titleText;
			if (PromptDialog == null) {
				PromptDialog = new PromptDialog(this) {
					Styles = "Dialog PromptDialog",
					FieldType = fieldType
				};
				PromptDialog.SetTitle(titleText);
				PromptDialog.SetMessage(messageText);
				PromptDialog.SetInputFieldValue(fieldValue);
			} else {
				PromptDialog.FieldType = fieldType;
				PromptDialog.SetTitle(titleText);
				PromptDialog.SetMessage(messageText);
				PromptDialog.SetInputFieldValue(fieldValue);
			}
			// This handler is attached even without a callback, because it also hides the keyboard
			// the input field may have opened.
			EventHandler handler = null;
			handler = (sender, e) => {
				if (callback != null) {
					DialogEventArgs dialogEventArgs = (DialogEventArgs)e;
					callback(dialogEventArgs.Confirmed, dialogEventArgs.Value);
				}
				PromptDialog.Dismissed -= handler;
				HideKeyboard();
			};
			PromptDialog.Dismissed += handler;
			EventHandler autoFocus = null;
			// The input field is focused only once the dialog reports it has been presented, and
			// this one-shot handler then detaches itself.
			autoFocus = (sender, e) => {
				PromptDialog.Presented -= autoFocus;
				PromptDialog.FocusInputField();
			};
			PromptDialog.Presented += autoFocus;
			PromptDialog.Toggle(true);
		}

		public void Select (JArray options, string titleText, string selectedValue, Action<bool,string,string> callback) {
			HideKeyboard();
			titleText = titleText == null || titleText == "" ? Core.MobileApp.LanguageManager.Get("Please Select") : titleText;
			if (SelectDialog == null) {
				SelectDialog = new ComboBox(this) {
					Styles = "Dialog SelectDialog"
				};
				SelectDialog.SetTitle(titleText);
				SelectDialog.SetOptions(options);
				if (selectedValue != null) {
					SelectDialog.SetSelectedValue(selectedValue);
				}
			} else {
				SelectDialog.SetTitle(titleText);
				if (selectedValue != null) {
					SelectDialog.SetOptions(null);
					SelectDialog.SetSelectedValue(selectedValue);
				}
				SelectDialog.SetOptions(options);
			}
			if (callback != null) {
				EventHandler handler = null;
				handler = (sender, e) => {
					DialogEventArgs dialogEventArgs = (DialogEventArgs)e;
					// The third callback argument is the first additional value, so the dialog
					// must supply at least one or indexing throws.
					callback(dialogEventArgs.Confirmed, dialogEventArgs.Value, dialogEventArgs.AdditionalValues[0]);
					SelectDialog.Dismissed -= handler;
				};
				SelectDialog.Dismissed += handler;
			}
			SelectDialog.Toggle(true);
		}

		public void Action (JArray actions, string titleText, Action<bool,string,string> callback) {
			HideKeyboard();
			titleText = titleText == null || titleText == "" ? Core.MobileApp.LanguageManager.Get("Action") : titleText;
			if (ActionDialog == null) {
				ActionDialog = new ActionBox(this) {
					Styles = "Dialog ActionDialog"
				};
				ActionDialog.SetTitle(titleText);
				ActionDialog.SetActions(actions);
			} else {
				ActionDialog.SetTitle(titleText);
				ActionDialog.SetActions(actions);
			}
			if (callback != null) {
				EventHandler handler = null;
				handler = (sender, e) => {
					DialogEventArgs dialogEventArgs = (DialogEventArgs)e;
					callback(dialogEventArgs.Confirmed, dialogEventArgs.Value, dialogEventArgs.AdditionalValues[0]);
					ActionDialog.Dismissed -= handler;
				};
				ActionDialog.Dismissed += handler;
			}
			ActionDialog.Toggle(true);
		}

		public void DatePicker (string currentDate, string minimumDate, string maximumDate, string dateFormat, string titleText, Action<bool,string> callback) {
			HideKeyboard();
			// A null or empty format falls back to the app-wide date format; the min, max and
			// current dates are strings in that format.
			dateFormat = dateFormat == null || dateFormat == "" ? Core.MobileApp.DateFormat : dateFormat;
			titleText = titleText == null || titleText == "" ? Core.MobileApp.LanguageManager.Get("Please Select") : titleText;
			if (DatePickerDialog == null) {
				// The date picker reuses the select dialog's style class.
				DatePickerDialog = new DatePicker(this) {
					Styles = "Dialog SelectDialog"
				};
				DatePickerDialog.SetTitle(titleText);
				DatePickerDialog.SetDateFormat(dateFormat);
				DatePickerDialog.SetCurrentDate(currentDate);
				DatePickerDialog.SetMinimumDate(minimumDate);
				DatePickerDialog.SetMaximumDate(maximumDate);
			} else {
				DatePickerDialog.SetTitle(titleText);
				DatePickerDialog.SetDateFormat(dateFormat);
				DatePickerDialog.SetCurrentDate(currentDate);
				DatePickerDialog.SetMinimumDate(minimumDate);
				DatePickerDialog.SetMaximumDate(maximumDate);
			}
			if (callback != null) {
				EventHandler handler = null;
				handler = (sender, e) => {
					DialogEventArgs dialogEventArgs = (DialogEventArgs)e;
					callback(dialogEventArgs.Confirmed, dialogEventArgs.Value);
					DatePickerDialog.Dismissed -= handler;
				};
				DatePickerDialog.Dismissed += handler;
			}
			DatePickerDialog.Toggle(true);
		}

		/// <summary>
		/// The indicator is built once: a container in the root layout holding a background view
		/// and an indeterminate spinner. Later calls only show it, and BringToFront keeps it above
		/// views added since.
		/// </summary>
		public virtual void ShowScreenLoading () {
			if (LoadingIndicator == null) {
				LoadingIndicator = new RelativeLayout(this);
				Core.MobileApp.StyleManager.ApplyStyles(LoadingIndicator, "ScreenLoadingIndicatorContainer", Layout);
				Layout.AddView(LoadingIndicator);
				View LoadingIndicatorBackground = new View(this);
				Core.MobileApp.StyleManager.ApplyStyles(LoadingIndicatorBackground, "ScreenLoadingIndicatorBackground", LoadingIndicator);
				LoadingIndicator.AddView(LoadingIndicatorBackground);
				ProgressBar LoadingIndicatorSpinner = new ProgressBar(this) {
					Indeterminate = true
				};
				Core.MobileApp.StyleManager.ApplyStyles(LoadingIndicatorSpinner, "LoadingIndicator ScreenLoadingIndicator", LoadingIndicator);
				LoadingIndicator.AddView(LoadingIndicatorSpinner);
			}
			LoadingIndicator.Visibility = ViewStates.Visible;
			LoadingIndicator.BringToFront();
		}
		/// <summary>
		/// Gone removes it from layout as well as hiding it; calling this before any show does
		/// nothing.
		/// </summary>
		public virtual void HideScreenLoading () {
			if (LoadingIndicator != null) {
				LoadingIndicator.Visibility = ViewStates.Gone;
			}
		}

		public void ShowLoadingOverlay (string labelText) {
			ShowLoadingOverlay(labelText, true);
		}
		public void ShowLoadingOverlay (string labelText, bool animated) {
			// The work is posted to the main thread, so this can be called from background
			// threads. The first call creates the overlay with the label; later calls update the
			// label and show it again.
			RunOnMainThread(() => {
				if (LoadingOverlay == null) {
					LoadingOverlay = new LoadingOverlay(this, labelText);
				} else {
					LoadingOverlay.SetLabelText(labelText);
					LoadingOverlay.Show(animated);
				}
			});
		}
		public void HideLoadingOverlay () {
			HideLoadingOverlay(true);
		}
		public void HideLoadingOverlay (bool animated) {
			RunOnMainThread(() => {
				if (LoadingOverlay != null) {
					LoadingOverlay.Hide(animated);
				}
			});
		}

		public void ShowInstructionOverlay (string labelText) {
			ShowInstructionOverlay(labelText, null, true);
		}
		public void ShowInstructionOverlay (string labelText, bool animated) {
			ShowInstructionOverlay(labelText, null, animated);
		}
		public void ShowInstructionOverlay (string labelText, string buttonText) {
			ShowInstructionOverlay(labelText, buttonText, true);
		}
		public void ShowInstructionOverlay (string labelText, string buttonText, bool animated) {
			RunOnMainThread(() => {
				if (InstructionOverlay == null) {
					InstructionOverlay = new InstructionOverlay(this, labelText, buttonText);
				} else {
					InstructionOverlay.SetLabelText(labelText);
					InstructionOverlay.SetButtonText(buttonText);
					InstructionOverlay.Show(animated);
				}
			});
		}
		public void HideInstructionOverlay () {
			HideInstructionOverlay(true);
		}
		public void HideInstructionOverlay (bool animated) {
			RunOnMainThread(() => {
				if (InstructionOverlay != null) {
					InstructionOverlay.Hide(animated);
				}
			});
		}

		/// <summary>
		/// Counts only the loading and instruction overlays; open dialogs are not included.
		/// </summary>
		public bool OverlayShowing () {
			return (LoadingOverlay != null && LoadingOverlay.Showing) || (InstructionOverlay != null && InstructionOverlay.Showing);
		}

		/// <summary>
		/// Empty hooks; screens that check a session override them.
		/// </summary>
		public virtual void ValidateSession () {}
		public virtual void ValidateSession (Action<bool> callback) {}

		public System.Timers.Timer SetTimeout (int timeout, Action callback) {
			// Passes false for the main-thread choice; the returned timer lets the caller stop it
			// later.
			return Utilities.SetTimeout(timeout, false, callback);
		}
		public System.Timers.Timer SetTimeout (int timeout, bool mainThread, Action callback) {
			return Utilities.SetTimeout(timeout, mainThread, callback);
		}
		public System.Timers.Timer SetInterval (int timeout, Action callback) {
			return Utilities.SetInterval(timeout, false, callback);
		}
		public System.Timers.Timer SetInterval (int timeout, bool mainThread, Action callback) {
			return Utilities.SetInterval(timeout, mainThread, callback);
		}

		/// <summary>
		/// Both thread helpers delegate to the utilities object, which exists only after OnCreate.
		/// </summary>
		public void RunOnMainThread (Action action) {
			Utilities.RunOnMainThread(action);
		}
		public void RunOnBackgroundThread (Action action) {
			Utilities.RunOnBackgroundThread(action);
		}
	}
}
