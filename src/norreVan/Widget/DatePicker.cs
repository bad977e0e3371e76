/*
 * Shows a dialog with a spinner-style date picker and OK and Cancel buttons, and returns the
 * chosen date as a string in DateFormat. The current, minimum and maximum dates live in fields, so
 * the setters work before layout. LayoutDialogContent pushes them into the picker when it builds
 * it, and each setter also updates the picker at once if it already exists. String setters parse
 * with the current DateFormat, so SetDateFormat must come first when the formats differ.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;

using quanerel.Core;
using quanerel.Core.Utilities;

using quanerel.norreVan.Utilities;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace quanerel.norreVan.Widget
{
    public class DatePicker : Dialog
    {
        protected Android.Widget.DatePicker Picker;

        protected Button OKButton;
        protected Button CancelButton;

        /// <summary>
        /// Without setter calls the dialog opens on the current time with the widest DateTime
        /// range.
        /// </summary>
        protected string DateFormat = MobileApp.DateFormat;
        protected DateTime CurrentDate = DateTime.Now;
        protected DateTime MinimumDate = DateTime.MinValue;
        protected DateTime MaximumDate = DateTime.MaxValue;


        public DatePicker() { }

        public DatePicker(Activity activity) : base(activity) { }


        public override void LayoutDialogContent()
        {
            base.LayoutDialogContent();

            Picker = new Android.Widget.DatePicker(Activity);
            Picker.SpinnersShown = true;
            Picker.CalendarViewShown = false;
            MobileApp.StyleManager.ApplyStyles(Picker, "DatePickerDialogPicker", Content);
            Content.AddView(Picker);

            // Applied from the fields, so values set before layout take effect here.
            Picker.DateTime = CurrentDate;
            Picker.MinDate = MinimumDate.DateToEpoch();
            Picker.MaxDate = MaximumDate.DateToEpoch();


            OKButton = new Button(Activity);
            MobileApp.StyleManager.ApplyStyles(OKButton, StyleNames["Button"] + " DialogButtonOK DatePickerDialogButtonOK", Buttons);
            OKButton.Text = MobileApp.LanguageManager.Get("OK");
            OKButton.SetSingleLine(true);
            Buttons.AddView(OKButton);

            OKButton.Click += delegate
            {
                // OK returns the picked date formatted with the format current at tap time; Cancel
                // returns an empty string.
                Toggle(false, new DialogEventArgs(true, DateUtilities.ToString(Picker.DateTime, DateFormat)));
            };


            CancelButton = new Button(Activity);
            MobileApp.StyleManager.ApplyStyles(CancelButton, StyleNames["Button"] + " DialogButtonCancel DatePickerDialogButtonCancel", Buttons);
            CancelButton.Text = MobileApp.LanguageManager.Get("CANCEL");
            CancelButton.SetSingleLine(true);
            Buttons.AddView(CancelButton);

            CancelButton.Click += delegate
            {
                Toggle(false, new DialogEventArgs(false, ""));
            };
        }


        public virtual void SetDateFormat(string dateFormat)
        {
            DateFormat = dateFormat;
        }


        /// <summary>
        /// A string that fails to parse falls back to the current time instead of throwing.
        /// </summary>
        public virtual void SetCurrentDate(string currentDate)
        {
            try
            {
                SetCurrentDate(currentDate.ToDate(DateFormat));
            }
            catch (Exception)
            {
                SetCurrentDate(DateTime.Now);
            }
        }


        /// <summary>
        /// Both overloads funnel into this one, which keeps the field and the picker in step.
        /// </summary>
        public virtual void SetCurrentDate(DateTime currentDate)
        {
            CurrentDate = currentDate;

            if (Picker != null)
            {
                Picker.DateTime = CurrentDate;
            }
        }


        /// <summary>
        /// A string that fails to parse removes the lower bound by using DateTime.MinValue.
        /// </summary>
        public virtual void SetMinimumDate(string minimumDate)
        {
            try
            {
                SetMinimumDate(minimumDate.ToDate(DateFormat));
            }
            catch (Exception)
            {
                SetMinimumDate(DateTime.MinValue);
            }
        }


        public virtual void SetMinimumDate(DateTime minimumDate)
        {
            MinimumDate = minimumDate;

            if (Picker != null)
            {
                Picker.MinDate = MinimumDate.DateToEpoch();
            }
        }


        /// <summary>
        /// A string that fails to parse removes the upper bound by using DateTime.MaxValue.
        /// </summary>
        public virtual void SetMaximumDate(string maximumDate)
        {
            try
            {
                SetMaximumDate(maximumDate.ToDate(DateFormat));
            }
            catch (Exception)
            {
                SetMaximumDate(DateTime.MaxValue);
            }
        }


        public virtual void SetMaximumDate(DateTime maximumDate)
        {
            MaximumDate = maximumDate;

            if (Picker != null)
            {
                Picker.MaxDate = MaximumDate.DateToEpoch();
            }
        }
    }
}
