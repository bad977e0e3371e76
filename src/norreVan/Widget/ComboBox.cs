/*
 * Shows a dialog for picking one entry from a JSON array of options, each an object with name,
 * value and an optional selected flag. LayoutDialogContent puts a container in place of the
 * dialog's content area. That container holds a ListView fed by a private caching adapter, and the
 * method also adds OK and Cancel buttons. SetOptions and SetSelectedValue work before or after
 * layout: they keep the selected name, value and position in fields and flag the matching option
 * in the JSON, and once the list exists they also refresh its rows. OK closes with the selected
 * value and name, Cancel with empty strings, and dismissal drops the options.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;

using quanerel.Core;

using quanerel.norreVan.Utilities;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace quanerel.norreVan.Widget
{
    public class ComboBox : Dialog
    {
        protected LinearLayout ListViewContainer;

        protected ListView ListView;
        protected Button OKButton;
        protected Button CancelButton;

        protected JArray Options;

        /// <summary>
        /// OptionsMaxHeight is the container's styled height and caps the list; OptionHeight is the
        /// per-row height used to size the container to its rows.
        /// </summary>
        protected int OptionsMaxHeight;
        protected int OptionHeight;

        protected string SelectedName = "";
        protected string SelectedValue = "";
        /// <summary>
        /// -1 means no option matches SelectedValue, or no options are loaded yet.
        /// </summary>
        protected int SelectedPosition = -1;


        public ComboBox() { }

        public ComboBox(Activity activity) : base(activity) { }


        public override void LayoutDialogContent()
        {
            base.LayoutDialogContent();

            ListViewContainer = new LinearLayout(Activity);
            ListViewContainer.Orientation = Android.Widget.Orientation.Vertical;
            MobileApp.StyleManager.ApplyStyles(ListViewContainer, StyleNames["Content"], Window);
            // The container is inserted at Content's index before Content is removed, so it takes
            // Content's place among the window's children.
            Window.AddView(ListViewContainer, Window.IndexOfChild(Content));
            Window.RemoveView(Content);

            // Read after styling, so the styled height becomes the cap in UpdateContentHeight.
            OptionsMaxHeight = ListViewContainer.LayoutParameters.Height;
            OptionHeight = (int) MobileApp.StyleManager.Get("SelectDialogOption", "Height", LayoutHelper.GetDP(40));

            ListView = new ListView(Activity);
            ListView.Clickable = true;
            ListView.Focusable = true;
            ListView.ItemsCanFocus = true;
            ListView.FocusableInTouchMode = true;
            ListView.OverScrollMode = OverScrollMode.Never;
            MobileApp.StyleManager.ApplyStyles(ListView, "SelectDialogOptions", ListViewContainer);
            // Options may still be null here; the adapter then reports zero rows.
            ListView.Adapter = new ComboBoxAdapter(this, Options);
            ListViewContainer.AddView(ListView);

            // Covers a selection made before layout, when ListView was still null and
            // SetSelectedValue could not scroll.
            if (SelectedPosition != -1)
            {
                ListView.SmoothScrollToPosition(SelectedPosition);
            }

            ListView.ItemClick += delegate (object sender, AdapterView.ItemClickEventArgs e)
            {
                // A tap only moves the selection; the dialog stays open until OK or Cancel.
                SetSelectedValue((string)Options[e.Position]["value"]);
            };

            Android.Graphics.Color color = (Android.Graphics.Color) MobileApp.StyleManager.Get("SelectDialogOptionSeperator", "BackgroundColor", Android.Graphics.Color.Gray);
            // The styled alpha fraction is scaled to a byte: the 0.5 default gives
            // Math.Round(127.5) = 128.
            color.A = (byte) Math.Round(255 * (float) MobileApp.StyleManager.Get("SelectDialogOptionSeperator", "Alpha", 0.5f));
            ListView.Divider = new ColorDrawable(color);
            // Falls back to the ListView's current divider height when no style sets one.
            ListView.DividerHeight = (int) MobileApp.StyleManager.Get("SelectDialogOptionSeperator", "Height", ListView.DividerHeight);

            OKButton = new Button(Activity);
            MobileApp.StyleManager.ApplyStyles(OKButton, StyleNames["Button"] + " DialogButtonOK SelectDialogButtonOK", Buttons);
            OKButton.Text = MobileApp.LanguageManager.Get("OK");
            OKButton.SetSingleLine(true);
            Buttons.AddView(OKButton);

            OKButton.Click += delegate
            {
                // The result carries whatever SelectedValue and SelectedName hold, which are empty
                // if nothing was ever selected.
                Toggle(false, new DialogEventArgs(true, SelectedValue, new string[] { SelectedName }));
            };


            CancelButton = new Button(Activity);
            MobileApp.StyleManager.ApplyStyles(CancelButton, StyleNames["Button"] + " DialogButtonCancel SelectDialogButtonCancel", Buttons);
            CancelButton.Text = MobileApp.LanguageManager.Get("CANCEL");
            CancelButton.SetSingleLine(true);
            Buttons.AddView(CancelButton);

            CancelButton.Click += delegate
            {
                Toggle(false, new DialogEventArgs(false, "", new string[] { "" }));
            };


            // Clear acts on the same JArray handed to SetOptions, so the caller's array is emptied
            // as well as this reference dropped.
            Dismissed += delegate
            {
                ListView.Adapter = null;
                if (Options != null) Options.Clear();
                Options = null;

                GC.Collect(0);
            };

            // Sizes the container for the options known at layout time.
            UpdateContentHeight();
        }



        /// <summary>
        /// Replaces the option list, rebuilding the adapter and height if the list already exists.
        /// A value set earlier through SetSelectedValue takes priority; otherwise the first option
        /// whose selected flag is true becomes the selection.
        /// </summary>
        public void SetOptions(JArray options)
        {
            Options = options;

            if (ListView != null)
            {
                ListView.Adapter = new ComboBoxAdapter(this, Options);
                UpdateContentHeight();
            }

            if (Options != null && Options.Count > 0)
            {
                // Reapplying the kept value also clears stale selected flags in the new array.
                if (SelectedValue != null && SelectedValue != "")
                {
                    SetSelectedValue(SelectedValue);
                }
                else
                {
                    for (int i = 0; i < Options.Count; i++)
                    {
                        JObject option = (JObject)Options[i];

                        if (option["selected"] != null && (bool)option["selected"])
                        {
                            SetSelectedValue((string)option["value"]);

                            break;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Stores the value even when no options are loaded, so a later SetOptions can apply it.
        /// Each option with a matching value is flagged selected and every other flagged option is
        /// unflagged. With duplicate values every match is flagged, and the last one sets
        /// SelectedName and SelectedPosition.
        /// </summary>
        public void SetSelectedValue(string selectedValue)
        {
            SelectedValue = selectedValue;

            if (Options != null && Options.Count > 0)
            {
                SelectedPosition = -1;
                for (int i = 0; i < Options.Count; i++)
                {
                    JObject option = (JObject)Options[i];

                    if ((string)option["value"] == SelectedValue)
                    {
                        option["selected"] = true;
                        SelectedName = (string)option["name"];
                        SelectedPosition = i;

                        // OptionViews holds a row only after GetView has built it; rows built
                        // later read the flag from the JSON instead.
                        if (ListView != null && ((ComboBoxAdapter)ListView.Adapter).OptionViews[i] != null)
                        {
                            ((ComboBoxAdapter)ListView.Adapter).OptionViews[i].Indicator.Checked = true;
                        }
                    }
                    else if (option["selected"] != null && (bool)option["selected"])
                    {
                        option["selected"] = false;

                        if (ListView != null && ((ComboBoxAdapter)ListView.Adapter).OptionViews[i] != null)
                        {
                            ((ComboBoxAdapter)ListView.Adapter).OptionViews[i].Indicator.Checked = false;
                        }
                    }
                }


                // Refreshes and scrolls only when a match was found; no match leaves the list
                // where it is.
                if (ListView != null && SelectedPosition != -1)
                {
                    ((ComboBoxAdapter)ListView.Adapter).NotifyDataSetChanged();

                    ListView.SmoothScrollToPosition(SelectedPosition);
                }
            }

        }


        /// <summary>
        /// Height is rows times OptionHeight plus one divider between each pair, capped at
        /// OptionsMaxHeight. For example, 5 options at 120 px with 2 px dividers give 5*120 + 4*2 =
        /// 608 px, or the cap if that is smaller. No options collapse the container to 0.
        /// </summary>
        private void UpdateContentHeight()
        {
            if (Options != null && Options.Count > 0)
            {
                ListViewContainer.LayoutParameters.Height = Math.Min(OptionsMaxHeight, (Options.Count * OptionHeight) + ((Options.Count - 1) * ListView.DividerHeight));
            }
            else
            {
                ListViewContainer.LayoutParameters.Height = 0;
            }
        }

        #region ComboBoxAdapter

        /// <summary>
        /// Builds each row once and caches it by position in OptionViews, ignoring convertView, so
        /// SetSelectedValue can reach a row's radio indicator directly.
        /// </summary>
        private class ComboBoxAdapter : BaseAdapter
        {
            private ComboBox ComboBox;

            private JArray Options;

            public ComboBoxOption[] OptionViews;


            public ComboBoxAdapter(ComboBox comboBox, JArray options)
            {
                ComboBox = comboBox;
                Options = options;

                // The cache is sized from the array at construction; SetOptions creates a new
                // adapter whenever it is given an array and the list exists.
                OptionViews = new ComboBoxOption[Options != null ? Options.Count : 0];
            }


            public override int Count
            {
                get
                {
                    return (Options != null) ? Options.Count : 0;
                }
            }


            /// <summary>
            /// Rows are read by position straight from Options, so no item object or id is exposed.
            /// </summary>
            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }


            public override long GetItemId(int position)
            {
                return 0;
            }


            public override bool AreAllItemsEnabled()
            {
                return true;
            }


            public override bool IsEnabled(int position)
            {
                return true;
            }


            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // A cached row is returned as is, so its label is fixed once built and only the
                // indicator changes afterwards.
                if (OptionViews[position] != null)
                {
                    return OptionViews[position];
                }

                OptionViews[position] = new ComboBoxOption(ComboBox.Activity);
                MobileApp.StyleManager.ApplyStyles(OptionViews[position], "SelectDialogOption", ComboBox.ListView);


                // Swaps the styled layout params for list params, keeping the styled height but
                // forcing full width.
                OptionViews[position].LayoutParameters = new AbsListView.LayoutParams(
                    AbsListView.LayoutParams.MatchParent, OptionViews[position].LayoutParameters.Height
                    );

                OptionViews[position].Text = new TextView(ComboBox.Activity);
                OptionViews[position].Text.Text = (string)Options[position]["name"];
                MobileApp.StyleManager.ApplyStyles(OptionViews[position].Text, "SelectDialogOptionButton", OptionViews[position]);
                OptionViews[position].AddView(OptionViews[position].Text);

                OptionViews[position].Indicator = new RadioButton(ComboBox.Activity);
                OptionViews[position].Indicator.Checked = (Options[position]["selected"] != null && (bool)Options[position]["selected"]);
                // The radio button takes no clicks or focus, so taps fall through to the
                // ListView's ItemClick handler.
                OptionViews[position].Indicator.Clickable = false;
                OptionViews[position].Indicator.Focusable = false;
                OptionViews[position].Indicator.FocusableInTouchMode = false;
                OptionViews[position].Indicator.Gravity = GravityFlags.Center;
                MobileApp.StyleManager.ApplyStyles(OptionViews[position].Indicator, "SelectDialogOptionIndicator", OptionViews[position]);
                OptionViews[position].AddView(OptionViews[position].Indicator);

                return OptionViews[position];
            }
        }

        /// <summary>
        /// One list row: the option's name label plus a radio indicator checked for the selected
        /// option.
        /// </summary>
        private class ComboBoxOption : Android.Widget.RelativeLayout
        {
            public TextView Text;
            public RadioButton Indicator;

            public ComboBoxOption(Context context) : base(context) { }
        }

        #endregion
    }
}
