/*
 * A dialog that shows a list of actions taken from a JSON array whose items carry "name" and
 * "value" keys, plus a cancel button. LayoutDialogContent puts a styled list container where the
 * base dialog's Content view was, and it takes that container's styled height as the upper limit
 * for the list. Tapping a row closes the dialog through Toggle with true and that row's value and
 * name. Cancel closes it with false and empty strings. SetActions works before or after layout,
 * and dismissal clears the array passed to it, so actions must be set again before the dialog is
 * reused.
 */
using System;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Graphics;
using Android.Graphics.Drawables;

using static quanerel.Core.MobileApp;

using quanerel.norreVan.Utilities;
using Android.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace quanerel.norreVan.Widget
{
    public class ActionBox : Dialog
    {
        protected LinearLayout ListViewContainer;
        protected ListView ListView;
        protected Button CancelButton;
        protected JArray Actions;
        protected int ActionsMaxHeight;
        protected int ActionHeight;

        public ActionBox() { }

        public ActionBox(Activity activity) : base(activity)
        {
        }

        public override void LayoutDialogContent()
        {
            base.LayoutDialogContent();

            ListViewContainer = new LinearLayout(Activity)
            {
                Orientation = Orientation.Vertical
            };

            StyleManager.ApplyStyles(ListViewContainer, StyleNames["Content"], Window);

            // The container is inserted at Content's index before Content is removed, so it takes
            // Content's place among Window's children.
            Window.AddView(ListViewContainer, Window.IndexOfChild(Content));
            Window.RemoveView(Content);

            // This must be read before the first UpdateContentHeight call, because that call
            // overwrites the same Height field.
            ActionsMaxHeight = ListViewContainer.LayoutParameters.Height;

            // Falls back to 40dp when the style gives no row height.
            ActionHeight = (int)StyleManager.Get("ActionDialogActionButton", "Height", LayoutHelper.GetDP(40));

            ListView = new ListView(Activity)
            {
                Clickable = true,
                Focusable = true,
                ItemsCanFocus = true,
                FocusableInTouchMode = true,
                OverScrollMode = OverScrollMode.Never
            };

            StyleManager.ApplyStyles(ListView, "ActionDialogActions", ListViewContainer);

            // The adapter sizes its view cache from Actions.Count (none while Actions is unset),
            // so SetActions after layout gives a new adapter.
            ListView.Adapter = new ActionBoxAdapter(this, Actions);
            ListViewContainer.AddView(ListView);

            ListView.ItemClick += (sender, e) =>
            {
                // e.Position indexes Actions directly, which stays consistent because a new
                // adapter is built whenever Actions is replaced.
                Toggle(false, new DialogEventArgs(true, (string)Actions[e.Position]["value"], new string[] { (string)Actions[e.Position]["name"] }));
            };

            Color actionSeperatorColor = (Color)StyleManager.Get("ActionDialogActionSeperator", "BackgroundColor", Color.Gray);
            // The style alpha runs from 0 to 1 and is scaled to a byte: the default 0.5 gives
            // Math.Round(127.5) = 128.
            actionSeperatorColor.A = (byte)Math.Round(255 * (float)StyleManager.Get("ActionDialogActionSeperator", "Alpha", 0.5f));

            ListView.Divider = new ColorDrawable(actionSeperatorColor);
            ListView.DividerHeight = (int)StyleManager.Get("ActionDialogActionSeperator", "Height", ListView.DividerHeight);

            CancelButton = new Button(Activity);
            StyleManager.ApplyStyles(CancelButton, StyleNames["Button"] + " DialogButtonCancel ActionDialogButtonCancel", Buttons);

            CancelButton.Text = LanguageManager.Get("CANCEL");
            CancelButton.SetSingleLine(true);

            Buttons.AddView(CancelButton);
            CancelButton.Click += (sender, e) =>
            {
                Toggle(false, new DialogEventArgs(false, "", new string[] { "" }));
            };

            Dismissed += (sender, e) =>
            {
                ListView.Adapter = null;

                // This clears the caller's JArray itself, not a copy.
                if (Actions != null) Actions.Clear();
                Actions = null;

                System.GC.Collect(0);
            };

            UpdateContentHeight();
        }

        public void SetActions(JArray actions)
        {
            Actions = actions;

            // Before layout ListView is null, so the array is only stored and LayoutDialogContent
            // builds the adapter later.
            if (ListView != null)
            {
                ListView.Adapter = new ActionBoxAdapter(this, Actions);

                UpdateContentHeight();
            }
        }

        private void UpdateContentHeight()
        {
            if (Actions != null && Actions.Count > 0)
            {
                // Dividers sit only between rows, hence Count - 1: with 3 actions of 120px and a
                // 2px divider the height is 360 + 4 = 364, capped at ActionsMaxHeight.
                ListViewContainer.LayoutParameters.Height = Math.Min(ActionsMaxHeight, Actions.Count * ActionHeight + (Actions.Count - 1) * ListView.DividerHeight);
            }
            else
            {
                // A null or empty array collapses the list area to zero height.
                ListViewContainer.LayoutParameters.Height = 0;
            }
        }

        /// <summary>
        /// Builds one styled TextView per row the first time it is requested and reuses it
        /// afterwards.
        /// </summary>
        private class ActionBoxAdapter : BaseAdapter {
            private ActionBox ActionBox;
            private JArray Actions;
            private TextView[] ActionViews;
  
            public ActionBoxAdapter (ActionBox actionBox, JArray actions) 
            {
                ActionBox = actionBox;
                Actions = actions;

                // There is one cache slot per action at construction, and a null array gives an
                // empty cache to match a Count of 0.
                ActionViews = new TextView[Actions != null ? Actions.Count : 0];
            }
   
            public override int Count {
                get {
                    if (Actions == null)
                    {
                        return 0;
                    }

                    return Actions.Count;
                }
            }
   
            public override Java.Lang.Object GetItem (int position) 
            {
                // The click handler reads Actions directly, so these placeholder item and id
                // values are never consulted by it.
                return null;
            }
   
            public override long GetItemId (int position) 
            {
                return 0;
            }
   
            public override bool AreAllItemsEnabled()
            {
                return true;
            }
   
            public override bool IsEnabled (int position)
            {
                return true;
            }
   
            public override View GetView (int position, View convertView, ViewGroup parent)
            {
                // The cached view is returned and convertView is ignored, so each row keeps its
                // own TextView.
                if (ActionViews [position] != null) 
                {
                    return ActionViews [position];
                }
     
                ActionViews[position] = new TextView(ActionBox.Activity)
                {
                    Text = (string)Actions[position]["name"]
                };

                StyleManager.ApplyStyles(ActionViews[position], "ActionDialogActionButton", ActionBox.ListView);
     
                // Replaces the params left by ApplyStyles with full-width list-row params, keeping
                // the styled height.
                ActionViews[position].LayoutParameters = new AbsListView.LayoutParams(AbsListView.LayoutParams.MatchParent, ActionViews[position].LayoutParameters.Height);
     
                return ActionViews [position];
            }
        }
    }
}
