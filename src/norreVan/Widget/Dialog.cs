/*
 * Provides a dialog fragment that builds its own view tree: a window, a title bar, scrolling
 * content and a row of buttons. Each part is styled from space-separated style names. Alert,
 * confirm and prompt subclasses fill the content and buttons through LayoutDialogContent. Showing
 * and hiding go through Toggle. On a first show, Toggle hands the fragment to the activity's
 * fragment manager, and Presented waits for OnStart. Later calls show or hide the existing
 * platform dialog and raise Presented or Dismissed at once. Buttons close the dialog by calling
 * Toggle(false) with DialogEventArgs. The setters keep text in fields, so values set before the
 * views exist are applied when the views are built.
 */
using System;
using System.Collections.Generic;

using quanerel.norreVan.Screen;
using quanerel.norreVan.Utilities;

using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

using quanerel.Core;
using static quanerel.Core.MobileApp;

namespace quanerel.norreVan.Widget
{
	public class Dialog : DialogFragment
	{
		/// <summary>
		/// Space-separated base style names. If this is null or blank, "Dialog" is used. Each name
		/// gets a per-part suffix in OnCreateView.
		/// </summary>
		public String Styles;

		/// <summary>
		/// When true, OnCreateView calls Toggle(true) every time the view is created.
		/// </summary>
		public Boolean AutoShow = false;
		/// <summary>
		/// When false, touching outside the dialog and cancelling it (for example with the back
		/// key) do not close it.
		/// </summary>
		public Boolean AutoHide = false;

		private String DefaultStyles = "Dialog";

		/// <summary>
		/// Its FragmentManager hosts the first show. Toggle also uses it in place of Activity
		/// before the fragment is attached.
		/// </summary>
		private Activity ParentActivity;

		protected LinearLayout Window;
		protected TextView TitleBar;
		protected ScrollView Content;
		protected LinearLayout Buttons;

		/// <summary>
		/// Maps each dialog part to its combined style class string. Subclasses read the "Button"
		/// entry when they style their own buttons.
		/// </summary>
		protected Dictionary<String, String> StyleNames;

		/// <summary>
		/// Guards the view tree so it is built only once. A later OnCreateView returns the same
		/// Window.
		/// </summary>
		protected Boolean Initialized;
		/// <summary>
		/// The last requested state, set by Toggle before the platform dialog exists, so OnStart
		/// can apply it.
		/// </summary>
		protected Boolean Showing;
		/// <summary>
		/// Set while a first show waits for OnStart. This stops Show from being called twice on the
		/// fragment.
		/// </summary>
		protected Boolean ShowPending;
		protected String TitleText = "";

		public event EventHandler Presented;
		public event EventHandler Dismissed;

		// The platform re-creates a shown dialog fragment through this constructor.
		public Dialog() {
		}

		public Dialog( Activity activity ) {
			ParentActivity = activity;
		}

		/// <summary>
		/// Removes the platform title and makes the window background transparent, so the styled
		/// Window layout draws the whole visible frame.
		/// </summary>
		public override Android.App.Dialog OnCreateDialog( Bundle savedInstanceState )
		{
			Android.App.Dialog Dialog = base.OnCreateDialog(savedInstanceState);

			if( !AutoHide ) {
				Dialog.SetCanceledOnTouchOutside(false);
			}
			Dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
			Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

			return Dialog;
		}

		public override void OnStart()
		{
			base.OnStart();

			if( !AutoHide ) {
				Dialog.SetCancelable(false);
			}
 
			// The dialog window wraps its content, so the width comes from the Window layout's own
			// width and minimum width.
			Dialog.Window.SetLayout(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			// Showing the fragment makes the platform display the dialog; if Toggle(false) came in
			// between, it is hidden again here. The Presented event for a first show is raised
			// here, because Toggle skips it while the dialog is still being created; a later start
			// (coming back to the app) raises none.
			if( !Showing ) {
				Dialog.Hide();
			} else if( ShowPending ) {
				OnPresented(new EventArgs());
			}
			ShowPending = false;
		}

		/// <summary>
		/// Builds the view tree on the first call. The platform calls this again when it re-creates
		/// the view.
		/// </summary>
		public override Android.Views.View OnCreateView( LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState )
		{
			if( !Initialized ) {
				StyleNames = new Dictionary<String, String>() {
					{ "Window", "" },
					{ "Background", "" },
					{ "TitleBar", "" },
					{ "Content", "" },
					{ "Buttons", "" },
					{ "Button", "" }
				};

				if( Styles == null || Styles.Trim() == "" ) {
					Styles = DefaultStyles;
				}

				// Each name gets every suffix appended. For example, Styles "Dialog Dark" gives
				// Window "DialogWindow DarkWindow" and Button "DialogButton DarkButton".
				foreach( String StyleName in Styles.Split(' ') ) {
					StyleNames["Window"] += (StyleNames["Window"] != "" ? " " : "") + StyleName + "Window";
					StyleNames["Background"] += (StyleNames["Background"] != "" ? " " : "") + StyleName + "Background";
					StyleNames["TitleBar"] += (StyleNames["TitleBar"] != "" ? " " : "") + StyleName + "TitleBar";
					StyleNames["Content"] += (StyleNames["Content"] != "" ? " " : "") + StyleName + "Content";
					StyleNames["Buttons"] += (StyleNames["Buttons"] != "" ? " " : "") + StyleName + "Buttons";
					StyleNames["Button"] += (StyleNames["Button"] != "" ? " " : "") + StyleName + "Button";
				}

				Window = new LinearLayout(Activity);
				Dictionary<String, Object> styles = StyleManager.ApplyStyles(Window, StyleNames["Window"], null);
				// If the applied styles include a Width, that width is read back from the window's
				// layout parameters and also used as the minimum width. Otherwise the window fills
				// its parent, with a minimum of 290 dp.
				Window.LayoutParameters = new LinearLayout.LayoutParams(styles.ContainsKey("Width") ? Window.LayoutParameters.Width : ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				Window.SetMinimumWidth(styles.ContainsKey("Width") ? Window.LayoutParameters.Width : LayoutHelper.GetDP(290));
				Window.Orientation = Android.Widget.Orientation.Vertical;

				TitleBar = new TextView(Activity);
				StyleManager.ApplyStyles(TitleBar, StyleNames["TitleBar"], Window);
				TitleBar.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				TitleBar.Text = TitleText;
				Window.AddView(TitleBar);

				Content = new ScrollView(Activity);
				StyleManager.ApplyStyles(Content, StyleNames["Content"], Window);
				Window.AddView(Content);

				Buttons = new LinearLayout(Activity);
				StyleManager.ApplyStyles(Buttons, StyleNames["Buttons"], Window);
				Buttons.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				Buttons.Orientation = Android.Widget.Orientation.Horizontal;
				Window.AddView(Buttons);

				// Runs only after Content, Buttons and StyleNames are ready, because subclass
				// layouts add views to them and read the style names.
				LayoutDialogContent();

				System.GC.Collect(0);

				Initialized = true;
			}

			if( AutoShow ) {
				Toggle(true);
			}

			return Window;
		}

		/// <summary>
		/// Hook for subclasses to fill Content and Buttons. It is called once per dialog, from the
		/// first OnCreateView.
		/// </summary>
		public virtual void LayoutDialogContent()
		{
		}

		/// <summary>
		/// Stores the title so that a call made before the views exist still shows up when the
		/// title bar is built.
		/// </summary>
		public virtual void SetTitle( String titleText )
		{
			TitleText = titleText;
			if( TitleBar != null ) {
				TitleBar.Text = TitleText;
			}
		}

		protected virtual void OnPresented( EventArgs eventArgs )
		{
			if( Presented != null ) {
				Presented(this, eventArgs);
			}
		}

		protected virtual void OnDismissed( EventArgs eventArgs )
		{
			if( Dismissed != null ) {
				Dismissed(this, eventArgs);
			}
		}

		/// <summary>
		/// Flips the state using Showing, which holds the last request even if the platform dialog
		/// does not exist yet.
		/// </summary>
		public virtual void Toggle()
		{
			Toggle(!Showing);
		}

		public virtual void Toggle( Boolean showDialog )
		{
			Toggle(showDialog, null);
		}

		public virtual void Toggle( Boolean showDialog, EventArgs eventArgs )
		{
			Boolean DialogJustCreated = false;

			// Showing is set before anything else, so OnStart and a later Toggle() see the new
			// request even while the first show is still pending.
			Showing = showDialog;
			// The keyboard is hidden after 100 ms, which gives the closing dialog time to release
			// focus. Before the fragment is attached, the activity it was made for does this.
			if( !Showing ) {
				((quanerelScreenActivity)(Activity ?? ParentActivity)).SetTimeout(100, true, ((quanerelScreenActivity)(Activity ?? ParentActivity)).HideKeyboard);
			}

			if( Showing ) {
				// On the first show the dialog does not exist yet, so the fragment is shown under
				// its type name as the tag, once until it starts. Presented is then raised from
				// OnStart rather than here.
				if( Dialog == null || Window == null ) {
					if( !ShowPending ) {
						Show(ParentActivity.FragmentManager, GetType().ToString());
					}
					ShowPending = true;
					DialogJustCreated = true;
				} else {
					Dialog.Show();
				}
			} else {
				// Before the dialog is created there is nothing to hide; OnStart hides it then.
				if( Dialog != null ) {
					Dialog.Hide();
				}
			}

			// Events fire only when the dialog was not just created. Buttons pass DialogEventArgs,
			// so handlers can cast to read the result, while a plain Toggle passes a bare
			// EventArgs.
			if( !DialogJustCreated ) {
				if( eventArgs == null ) {
					eventArgs = new EventArgs();
				}

				if( Showing ) {
					OnPresented(eventArgs);
				} else {
					OnDismissed(eventArgs);
				}
			}

			System.GC.Collect(0);
		}
	}

	/// <summary>
	/// Result of closing a dialog. Confirmed is true for OK or Enter and false for Cancel. Value
	/// holds any entered text. The parameterless constructor means confirmed with no value.
	/// </summary>
	public class DialogEventArgs : EventArgs
	{
		public Boolean Confirmed;
		public String Value;
		public String[] AdditionalValues;

		public DialogEventArgs()
			: this(true, null, null)
		{
		}

		public DialogEventArgs( Boolean confirmed )
			: this(confirmed, null, null)
		{
		}

		public DialogEventArgs( Boolean confirmed, String value )
			: this(confirmed, value, null)
		{
		}

		public DialogEventArgs( Boolean confirmed, String value, String[] additionalValues )
		{
			Confirmed = confirmed;
			Value = value;
			AdditionalValues = additionalValues;
		}
	}

	/// <summary>
	/// Shows a message in the scrolling content and a single OK button. OK dismisses the dialog
	/// with Confirmed true.
	/// </summary>
	public class AlertDialog : Dialog
	{
		protected TextView Message;
		protected Button OKButton;

		protected String MessageText = "";

		public AlertDialog()
		{
		}

		public AlertDialog( Activity activity )
			: base(activity)
		{
		}

		public override void LayoutDialogContent()
		{
			Message = new TextView(Activity);
			StyleManager.ApplyStyles(Message, "AlertDialogMessage", Content);
			Message.Text = MessageText;
			Content.AddView(Message);

			OKButton = new Button(Activity);
			// With the default Styles this gives "DialogButton DialogButtonOK
			// AlertDialogButtonOK".
			StyleManager.ApplyStyles(OKButton, StyleNames["Button"] + " DialogButtonOK AlertDialogButtonOK", Buttons);
			OKButton.Text = LanguageManager.Get("OK");
			OKButton.SetSingleLine(true);
			Buttons.AddView(OKButton);
			OKButton.Click += (sender, e) => {
				Toggle(false, new DialogEventArgs(true));
			};
		}

		/// <summary>
		/// Stores the message so it is used when the text view is built later, and updates the text
		/// view at once if it already exists.
		/// </summary>
		public virtual void SetMessage( String messageText )
		{
			MessageText = messageText;
			if( Message != null ) {
				Message.Text = MessageText;
			}
		}
	}

	/// <summary>
	/// Reuses the alert layout and adds a Cancel button after OK. Cancel dismisses the dialog with
	/// Confirmed false.
	/// </summary>
	public class ConfirmDialog : AlertDialog
	{
		protected Button CancelButton;

		public ConfirmDialog()
		{
		}

		public ConfirmDialog( Activity activity )
			: base(activity)
		{
		}

		public override void LayoutDialogContent()
		{
			base.LayoutDialogContent();

			// Styles the OK button built by the base layout a second time, this time with the
			// confirm-specific style names.
			StyleManager.ApplyStyles(OKButton, StyleNames["Button"] + " DialogButtonOK ConfirmDialogButtonOK", Buttons);

			CancelButton = new Button(Activity);
			StyleManager.ApplyStyles(CancelButton, StyleNames["Button"] + " DialogButtonCancel ConfirmDialogButtonCancel", Buttons);
			CancelButton.Text = LanguageManager.Get("CANCEL");
			CancelButton.SetSingleLine(true);
			Buttons.AddView(CancelButton);
			CancelButton.Click += (sender, e) => {
				Toggle(false, new DialogEventArgs(false));
			};
		}
	}

	/// <summary>
	/// Asks for text in either a one-line field or a multi-line field. Only the field chosen by
	/// FieldType is visible, and OK, Enter or Cancel report the result through DialogEventArgs.
	/// </summary>
	public class PromptDialog : Dialog
	{
		public enum PromptDialogFieldType {
			Small, Large
		}

		private PromptDialogFieldType fieldType;
		public PromptDialogFieldType FieldType {
			get {
				return fieldType;
			}
			// Before layout, this only stores the value, and the fields pick it up when they are
			// built. After layout, it switches which field is visible.
			set {
				fieldType = value;
				if( InputField != null ) {
					InputField.Visibility = fieldType == PromptDialogFieldType.Small ? ViewStates.Visible : ViewStates.Gone;
				}
				if( InputLargeField != null ) {
					InputLargeField.Visibility = fieldType == PromptDialogFieldType.Large ? ViewStates.Visible : ViewStates.Gone;
				}
			}
		}

		protected TextView Message;
		protected EditText InputField;
		protected EditText InputLargeField;
		protected Button OKButton;
		protected Button CancelButton;

		protected String MessageText = "";
		protected String InputFieldValue = "";

		public PromptDialog()
		{
		}

		public PromptDialog( Activity activity )
			: base(activity)
		{
		}

		public override void LayoutDialogContent()
		{
			base.LayoutDialogContent();

			// A vertical layout takes the scroll view's place at the same index, so the message
			// and fields stack between the title bar and the buttons.
			LinearLayout NewContent = new LinearLayout(Activity);
			NewContent.Orientation = Android.Widget.Orientation.Vertical;
			StyleManager.ApplyStyles(NewContent, StyleNames["Content"], Window);
			Window.AddView(NewContent, Window.IndexOfChild(Content));
			Window.RemoveView(Content);

			Message = new TextView(Activity);
			StyleManager.ApplyStyles(Message, "PromptDialogMessage", NewContent);
			Message.Text = MessageText;
			NewContent.AddView(Message);

			// The stored value goes only into the field that matches the current FieldType. The
			// other field starts empty.
			InputField = new EditText(Activity) {
				Text = FieldType == PromptDialogFieldType.Small ? InputFieldValue : "",
				InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagAutoCorrect,
				ImeOptions = Android.Views.InputMethods.ImeAction.Done,
				Visibility = FieldType == PromptDialogFieldType.Small ? ViewStates.Visible : ViewStates.Gone
			};
			StyleManager.ApplyStyles(InputField, "Field PromptDialogField", NewContent);
			NewContent.AddView(InputField);
			// Releasing Enter confirms with the one-line field's text. Every other key is left
			// unhandled, so normal typing still works.
			InputField.KeyPress += (object sender, View.KeyEventArgs e) => {
                if( (e.Event.Action == KeyEventActions.Up) && (e.KeyCode == Keycode.Enter) ) {
					Toggle(false, new DialogEventArgs(true, InputField.Text));
					e.Handled = true;
				} else {
					e.Handled = false;
				}
			};

			// This field has no Enter handler and is multi-line, so Enter adds a line break. The
			// user confirms with OK.
			InputLargeField = new EditText(Activity) {
				Text = FieldType == PromptDialogFieldType.Large ? InputFieldValue : "",
				InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagMultiLine | Android.Text.InputTypes.TextFlagAutoCorrect,
				Visibility = FieldType == PromptDialogFieldType.Large ? ViewStates.Visible : ViewStates.Gone
			};
			StyleManager.ApplyStyles(InputLargeField, "LargeField PromptDialogField PromptDialogLargeField", NewContent);
			NewContent.AddView(InputLargeField);

			OKButton = new Button(Activity);
			StyleManager.ApplyStyles(OKButton, StyleNames["Button"] + " DialogButtonOK PromptDialogButtonOK", Buttons);
			OKButton.Text = LanguageManager.Get("OK");
			OKButton.SetSingleLine(true);
			Buttons.AddView(OKButton);
			OKButton.Click += (sender, e) => {
				// Reports the text of whichever field FieldType makes visible.
				Toggle(false, new DialogEventArgs(true, FieldType == PromptDialogFieldType.Small ? InputField.Text : InputLargeField.Text));
			};

			CancelButton = new Button(Activity);
			StyleManager.ApplyStyles(CancelButton, StyleNames["Button"] + " DialogButtonCancel PromptDialogButtonCancel", Buttons);
			CancelButton.Text = LanguageManager.Get("CANCEL");
			CancelButton.SetSingleLine(true);
			Buttons.AddView(CancelButton);
			CancelButton.Click += (sender, e) => {
				// Cancel reports Confirmed false with an empty Value.
				Toggle(false, new DialogEventArgs(false, ""));
			};
		}

		public virtual void SetMessage( String messageText )
		{
			MessageText = messageText;
			if( Message != null ) {
				Message.Text = MessageText;
			}
		}

		/// <summary>
		/// Writes the value into both fields once they exist. Before layout, the value is stored
		/// and placed only in the field that matches FieldType.
		/// </summary>
		public virtual void SetInputFieldValue( String fieldValue )
		{
			InputFieldValue = fieldValue;
			if( InputField != null ) {
				InputField.Text = InputFieldValue;
			}
			if( InputLargeField != null ) {
				InputLargeField.Text = InputFieldValue;
			}
		}

		/// <summary>
		/// Casts Activity, so the fragment must be attached. It opens the keyboard on whichever
		/// field is visible.
		/// </summary>
		public virtual void FocusInputField()
		{
			if( FieldType == PromptDialogFieldType.Small ) {
				((quanerelScreenActivity)Activity).ShowKeyboard(InputField);
			} else {
				((quanerelScreenActivity)Activity).ShowKeyboard(InputLargeField);
			}
		}
	}
}
