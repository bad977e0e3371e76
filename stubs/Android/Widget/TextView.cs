// Stand-in for Mono.Android: Android.Widget.TextView, EditText, Button, CompoundButton, RadioButton (text, hint, colours, size, typeface; no drawing).
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
	public partial class TextView : View
	{
		string text = "";
		string hint;
		Color textColor = Color.Black;
		Color hintTextColor = Color.Gray;
		readonly Paint paint = new Paint();

		public TextView(Context context) : base(context)
		{
			// 14sp, the platform's default text size.
			paint.TextSize = ToPixels(ComplexUnitType.Sp, 14);
		}

		public virtual string Text
		{
			get { return text; }
			set { SetText(value); }
		}

		internal void SetText(string value)
		{
			string before = text;
			text = value ?? "";
			OnTextChanged(new Java.Lang.String(text), 0, before.Length, text.Length);
		}

		protected virtual void OnTextChanged(Java.Lang.ICharSequence text, int start, int lengthBefore, int lengthAfter)
		{
		}

		public virtual string Hint
		{
			get { return hint; }
			set { hint = value; }
		}

		public virtual void SetTextColor(Color color)
		{
			textColor = color;
		}

		public int CurrentTextColor { get { return textColor.ToArgb(); } }

		public virtual void SetHintTextColor(Color color)
		{
			hintTextColor = color;
		}


		// The size in pixels.
		public float TextSize
		{
			get { return paint.TextSize; }
		}

		public virtual void SetTextSize(ComplexUnitType unit, float size)
		{
			paint.TextSize = ToPixels(unit, size);
		}

		float ToPixels(ComplexUnitType unit, float size)
		{
			if (Context == null || Context.Resources == null)
				return size;
			return TypedValue.ApplyDimension(unit, size, Context.Resources.DisplayMetrics);
		}

		public Typeface Typeface
		{
			get { return paint.Typeface; }
			set { paint.Typeface = value; }
		}

		public Paint Paint { get { return paint; } }

		/// <summary>
		/// Defaults to no gravity flags in this stub, whereas Android's TextView starts with top
		/// and start gravity.
		/// </summary>
		public GravityFlags Gravity { get; set; }

		internal bool SingleLine { get; private set; }

		public void SetSingleLine(bool singleLine)
		{
			SingleLine = singleLine;
		}

		public TextUtils.TruncateAt Ellipsize { get; set; }

		/// <summary>
		/// Starts false in this stub, while Android's TextView includes font padding unless
		/// SetIncludeFontPadding(false) is called.
		/// </summary>
		internal bool IncludeFontPadding { get; private set; }

		public void SetIncludeFontPadding(bool includepad)
		{
			IncludeFontPadding = includepad;
		}

		public virtual InputTypes InputType { get; set; }

		public ImeAction ImeOptions { get; set; }

		internal bool CursorVisible { get; private set; }

		public void SetCursorVisible(bool visible)
		{
			CursorVisible = visible;
		}

		// What the screen shows: a password field shows one dot a character.
		internal string DisplayedText
		{
			get
			{
				InputTypes variation = InputType & (InputTypes)0xff0;
				if ((InputType & (InputTypes)0xf) == InputTypes.ClassText && variation == InputTypes.TextVariationPassword)
					return new string('\u2022', text.Length);
				return text;
			}
		}
	}

	public partial class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
			Focusable = true;
			FocusableInTouchMode = true;
			Clickable = true;
			InputType = InputTypes.ClassText;
			SetCursorVisible(true);
		}

		// Taps focus the field (and so raise the keyboard on a device).
		public override bool OnTouchEvent(MotionEvent e)
		{
			if (e.Action == MotionEventActions.Up && !IsFocused)
				RequestFocus();
			return base.OnTouchEvent(e);
		}
	}

	public partial class Button : TextView
	{
		public Button(Context context) : base(context)
		{
			Clickable = true;
			Focusable = true;
			Gravity = GravityFlags.Center;
		}
	}

	public abstract partial class CompoundButton : Button
	{
		bool isChecked;

		protected CompoundButton(Context context) : base(context)
		{
		}

		public virtual bool Checked
		{
			get { return isChecked; }
			set { isChecked = value; }
		}

		public virtual void Toggle()
		{
			Checked = !Checked;
		}

		public override bool PerformClick()
		{
			Toggle();
			return base.PerformClick();
		}
	}

	public partial class RadioButton : CompoundButton
	{
		public RadioButton(Context context) : base(context)
		{
			Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
		}

		// A radio button cannot be unchecked by the user.
		public override void Toggle()
		{
			if (!Checked)
				base.Toggle();
		}
	}
}
