using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

using quanerel.Core;

namespace quanerel.norreVan.Widget
{
    /// <summary>
    /// A checkbox control that focuses on UI flexibility. This control allows the checkmark to be displayed to the left or right of the text with customizable location and size accordingly.
    /// </summary>
    public class Checkbox : RelativeLayout
    {
        /// <summary>
        /// Gets/sets the text value.
        /// </summary>
        public string Text;

        /// <summary>
        /// Gets/set the styles to be rendered with this component.
        /// </summary>
        public string Styles;

        /// <summary>
        /// Gets/set if the box should be checked.
        /// </summary>
        public bool Checked 
        {
            get { return isChecked; }
            set
            {
                isChecked = value;

                // Check is null until Render runs. The setter still stores the state, and Render
                // applies it.
                if (Check != null) Check.Visibility = isChecked ? ViewStates.Visible : ViewStates.Invisible;
            }
        }
        private bool isChecked = false;

        // PRIVATE MEMBERS

        private TextView TextLabel;
        private RelativeLayout Box;
        private TextView Check;

        private string DefaultStyles = "Checkbox";

        private Dictionary<string, string> StyleNames;

        private string TextPosition = "RIGHT";
        private int TextOffset = 0;

        /// <summary>
        /// Gets/sets the checkbox value when it is checked.
        /// </summary>
        public string Value = "Y";

        private bool Initialized = false;

        /// <summary>
        /// A checkbox control constructor for the Android platform.
        /// </summary>
        /// <param name="context">The Android platform context.</param>
        public Checkbox(Context context) : base(context) { }

        /// <summary>
        /// Renders the checkbox
        /// </summary>
        /// <param name="parent">The parent view group to which the checkbox will be rendered.</param>
        public void Render(ViewGroup parent)
        {
            // Views are built only once. Later calls change nothing, so Text or Styles set after
            // the first render are not applied.
            if (!Initialized)
            {
                // Initialize style names
                StyleNames = new Dictionary<string, string>
                {
                    { "Base", "" },
                    { "Box", "" },
                    { "Text", "" },
                    { "Check", "" }
                };

                // Apply optional styles
                if (Styles == null || Styles.Trim() == "")
                {
                    Styles = DefaultStyles;
                }

                // Each style class yields one class per part. Example: "Checkbox Large" gives a
                // Box style of "CheckboxBox LargeBox".
                foreach (string StyleName in Styles.Split(' '))
                {
                    StyleNames["Base"] += (StyleNames["Base"] != "" ? " " : "") + StyleName;
                    StyleNames["Box"] += (StyleNames["Box"] != "" ? " " : "") + StyleName + "Box";
                    StyleNames["Text"] += (StyleNames["Text"] != "" ? " " : "") + StyleName + "Text";
                    StyleNames["Check"] += (StyleNames["Check"] != "" ? " " : "") + StyleName + "Check";
                }

                MobileApp.StyleManager.ApplyStyles(this, StyleNames["Base"], parent);

                // Get the text position
                TextPosition = ((string)MobileApp.StyleManager.Get(StyleNames["Text"], "Position", TextPosition)).ToUpper();
                // Leaves room for the box beside the text: spacing plus box width (default 25)
                // plus the box's left and right values. Example: 5 + 25 + 0 + 0 = 30.
                TextOffset = (int)MobileApp.StyleManager.Get(StyleNames["Text"], "HorizontalSpacing", 0)
                           + (int)MobileApp.StyleManager.Get(StyleNames["Box"], "Width", 25)
                           + (int)MobileApp.StyleManager.Get(StyleNames["Box"], "Left", 0)
                           + (int)MobileApp.StyleManager.Get(StyleNames["Box"], "Right", 0);

                // Apply the text
                TextLabel = new TextView(Context);
                TextLabel.Text = Text;
                MobileApp.StyleManager.ApplyStyles(TextLabel, StyleNames["Text"], this);

                TextLabel.LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);

                // With the text on the left the box sits on the right, so the margin goes on the
                // right side.
                if (TextPosition == "LEFT")
                {
                    (TextLabel.LayoutParameters as LayoutParams).RightMargin = TextOffset;
                }

                else
                {
                    (TextLabel.LayoutParameters as LayoutParams).LeftMargin = TextOffset;
                }

                AddView(TextLabel);

                // Apply the box
                Box = new RelativeLayout(Context);
                MobileApp.StyleManager.ApplyStyles(Box, StyleNames["Box"], this);
                AddView(Box);

                // Apply the checkmark
                Check = new TextView(Context);
                MobileApp.StyleManager.ApplyStyles(Check, "GlyphIcon GlyphIcon.Checkmark " + StyleNames["Check"], this);
                // Applies a Checked value that was set before Render.
                Check.Visibility = Checked ? ViewStates.Visible : ViewStates.Invisible;
                AddView(Check);

                // A click anywhere on the control toggles it.
                this.Click += (sender, e) => Toggle();

                // Flag that the checkbox has been initialized
                Initialized = true;
            }
        }

        /// <summary>
        /// Toggles the value of the checkbox.
        /// </summary>
        public void Toggle()
        {
            Checked = !Checked;
            // Changed fires only through Toggle. Setting Checked directly raises no event.
            OnChanged(EventArgs.Empty);
        }

        // EVENTS

        /// <summary>
        /// Triggered when the checkbox value is changed.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Triggers the Changed event.
        /// </summary>
        /// <param name="eventArgs">EventArgs in relation to the event.</param>
        protected void OnChanged(EventArgs eventArgs)
        {
            if (this.Changed != null)
            {
                this.Changed(this, eventArgs);
            }
        }
    }
}
