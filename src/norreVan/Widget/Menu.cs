/*
 * Builds a styled, selectable list of entries from a JSON array and keeps track of one selected
 * entry. Render runs once: it expands the space-separated Styles string into per-part style names,
 * reads the selected-state colours, applies the base styles, turns the view's margins into
 * padding, attaches a container if a subclass made one, and converts each JSON object into an
 * entry through AddMenuItem. Each entry is a RelativeLayout holding an optional icon, a text, an
 * optional count badge, a chevron and a full-size button; touching the button restyles it, and
 * clicking it changes the selection and raises Select. Subclasses supply the container and the
 * LayoutMenuItems pass that places entries. The small view classes below remember their first
 * background colour, image or text colour so that a deselected entry can be restored.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using quanerel.norreVan.Utilities;

namespace quanerel.norreVan.Widget
{
    /// <summary>
    /// Subclasses must create MenuItemsContainer before calling Render and override LayoutMenuItems
    /// to attach the entry views.
    /// </summary>
    public class Menu : RelativeLayout
    {
        /// <summary>
        /// Used when Styles is null or blank at the time Render runs.
        /// </summary>
        private String DefaultStyles = "Menu";

        /// <summary>
        /// Space-separated base style names, each expanded into part names in Render; it must be
        /// set before the first Render to have any effect.
        /// </summary>
        public String Styles;
        /// <summary>
        /// Maps each part key to a space-separated list with one name per base style; for example,
        /// Styles "Menu Dark" gives Item = "MenuItem DarkItem".
        /// </summary>
        protected Dictionary<String, String> StyleNames;

        /// <summary>
        /// When false, pressing or clicking the entry that is already selected neither applies the
        /// TouchDown style nor raises Select.
        /// </summary>
        public Boolean Reselectable = true;

        /// <summary>
        /// Stays null in this class. When it is null, entry styles are resolved against the menu
        /// itself, and entry views are attached only by a subclass's LayoutMenuItems.
        /// </summary>
        protected ViewGroup MenuItemsContainer;
        /// <summary>
        /// Read only once, in the first Render.
        /// </summary>
        private JArray MenuItems;
        /// <summary>
        /// Keeps display order; both this list and the dictionary are created in Render, so
        /// AddMenuItem and RemoveMenuItem need Render to have run first.
        /// </summary>
        public List<MenuItem> MenuItemsList;
        /// <summary>
        /// Keyed by entry Id; GetMenuItem and UpdateCounts look entries up here.
        /// </summary>
        protected Dictionary<String, MenuItem> MenuItemsDictionary;

        /// <summary>
        /// The current selection; the touch and click handlers and UpdatedSelectedItem compare its
        /// Id with the entry's Id.
        /// </summary>
        public MenuItem SelectedItem;

        /// <summary>
        /// Entries cycle through five numbered style variants: the 1st and 6th get Item1, the 2nd
        /// and 7th get Item2.
        /// </summary>
        private int UniqueItemClasses = 5;
        /// <summary>
        /// Counter for generated ids; it advances only for entries whose JSON has no "id".
        /// </summary>
        private int Ids = 0;

        /// <summary>
        /// Toggle() passes its negation to Toggle(bool); the base Toggle(bool) does nothing, so
        /// subclasses must keep this value current.
        /// </summary>
        protected Boolean Showing = true;

        /// <summary>
        /// Set at the end of the first Render. It guards the one-time build and decides whether
        /// adding or removing an entry triggers a layout pass.
        /// </summary>
        protected Boolean Initialized = false;
        
        /// <summary>
        /// Raised with the newly selected entry as the sender.
        /// </summary>
        public event EventHandler Select;
        
        private Color selectedImageColor;
        /// <summary>
        /// Color is a value type with no null, so this flag records whether a selected image colour
        /// was ever supplied.
        /// </summary>
        public Boolean SelectedImageColorSet = false;
        /// <summary>
        /// UpdatedSelectedItem tints icons only after this has been assigned, either from the
        /// ItemSelected styles or by the caller.
        /// </summary>
        public Color SelectedImageColor { 
            get { return selectedImageColor; }
            set {
                selectedImageColor = value;
                SelectedImageColorSet = true;
            }
        }
        
        private Color selectedBackgroundColor;
        /// <summary>
        /// UpdatedSelectedItem changes the background only when this flag is true.
        /// </summary>
        public Boolean SelectedBackgroundColorSet = false;
        public Color SelectedBackgroundColor { 
            get { return selectedBackgroundColor; }
            set {
                selectedBackgroundColor = value;
                SelectedBackgroundColorSet = true;
            }
        }

        /// <summary>
        /// Only stores the array; nothing is built until Render.
        /// </summary>
        public Menu(Activity activity, JArray menuItems) : base(activity)
        {
            MenuItems = menuItems;
        }

        public virtual void Render(ViewGroup parent)
        {
            // Later calls do nothing, so changes to Styles after the first Render are not applied.
            if (!Initialized)
            {
                // Every key starts empty so the loop below can tell whether to put a space before
                // the next name.
                StyleNames = new Dictionary<String, String>()
                {
                    {"Base", ""},
                    {"Item", ""},
                    {"Item1", ""},
                    {"Item2", ""},
                    {"Item3", ""},
                    {"Item4", ""},
                    {"Item5", ""},
                    {"ItemSelected", ""},
                    {"Icon", ""},
                    {"Text", ""},
                    {"Arrow", ""},
                    {"Count", ""},
                    {"CountText", ""},
                    {"CountBackground", ""},
                    {"CountBackground1", ""},
                    {"CountBackground2", ""},
                    {"CountBackground3", ""},
                    {"CountBackground4", ""},
                    {"CountBackground5", ""},
                    {"TouchUp", ""},
                    {"TouchDown", ""},
                };

                // A Styles value of only whitespace also falls back to the default.
                if (Styles == null || Styles.Trim() == "")
                {
                    Styles = DefaultStyles;
                }

                // Splitting on single spaces means a double space yields an empty name, which
                // produces bare part names such as "Item".
                foreach(String style in Styles.Split(' '))
                {
                    // For Styles "Menu Dark", Base ends up as "Menu Dark" and Item3 as "MenuItem3
                    // DarkItem3".
                    StyleNames["Base"] += (StyleNames["Base"] != "" ? " " : "") + style;
                    StyleNames["Item"] += (StyleNames["Item"] != "" ? " " : "") + style + "Item";
                    StyleNames["Item1"] += (StyleNames["Item1"] != "" ? " " : "") + style + "Item1";
                    StyleNames["Item2"] += (StyleNames["Item2"] != "" ? " " : "") + style + "Item2";
                    StyleNames["Item3"] += (StyleNames["Item3"] != "" ? " " : "") + style + "Item3";
                    StyleNames["Item4"] += (StyleNames["Item4"] != "" ? " " : "") + style + "Item4";
                    StyleNames["Item5"] += (StyleNames["Item5"] != "" ? " " : "") + style + "Item5";
                    StyleNames["ItemSelected"] += (StyleNames["ItemSelected"] != "" ? " " : "") + style + "ItemSelected";
                    StyleNames["Icon"] += (StyleNames["Icon"] != "" ? " " : "") + style + "Icon";
                    StyleNames["Text"] += (StyleNames["Text"] != "" ? " " : "") + style + "Text";
                    StyleNames["Arrow"] += (StyleNames["Arrow"] != "" ? " " : "") + style + "Arrow";
                    StyleNames["Count"] += (StyleNames["Count"] != "" ? " " : "") + style + "Count";
                    StyleNames["CountText"] += (StyleNames["CountText"] != "" ? " " : "") + style + "CountText";
                    StyleNames["CountBackground"] += (StyleNames["CountBackground"] != "" ? " " : "") + style + "CountBackground";
                    StyleNames["CountBackground1"] += (StyleNames["CountBackground1"] != "" ? " " : "") + style + "CountBackground1";
                    StyleNames["CountBackground2"] += (StyleNames["CountBackground2"] != "" ? " " : "") + style + "CountBackground2";
                    StyleNames["CountBackground3"] += (StyleNames["CountBackground3"] != "" ? " " : "") + style + "CountBackground3";
                    StyleNames["CountBackground4"] += (StyleNames["CountBackground4"] != "" ? " " : "") + style + "CountBackground4";
                    StyleNames["CountBackground5"] += (StyleNames["CountBackground5"] != "" ? " " : "") + style + "CountBackground5";
                    StyleNames["TouchUp"] += (StyleNames["TouchUp"] != "" ? " " : "") + style + "TouchUp";
                    StyleNames["TouchDown"] += (StyleNames["TouchDown"] != "" ? " " : "") + style + "TouchDown";
                }

                // Selected Styles
                var selectedImageColor = quanerel.Core.MobileApp.StyleManager.Get(StyleNames["ItemSelected"], "ImageColor");
                var selectedBackgroundColor = quanerel.Core.MobileApp.StyleManager.Get(StyleNames["ItemSelected"], "BackgroundColor");
                // A style value that is not a Color leaves the matching flag false, so selection
                // will not apply that colour.
                if (selectedImageColor != null && selectedImageColor is Color)
                {
                    SelectedImageColor = (Color)selectedImageColor;
                }
                if (selectedBackgroundColor != null && selectedBackgroundColor is Color)
                {
                    SelectedBackgroundColor = (Color)selectedBackgroundColor;
                }

                // Base Styles
                quanerel.Core.MobileApp.StyleManager.ApplyStyles(this, StyleNames["Base"], parent);
                
                // Adjust layout
                try
                {
                    // Margins set by the base styles become padding and the margins are then
                    // cleared, so the styled spacing lies inside the menu's own bounds. If
                    // LayoutParameters is null or not a RelativeLayout.LayoutParams, the cast
                    // throws and the catch leaves the margins unchanged.
                    SetPadding(
                        ((LayoutParams)LayoutParameters).LeftMargin,
                        ((LayoutParams)LayoutParameters).TopMargin,
                        ((LayoutParams)LayoutParameters).RightMargin,
                        ((LayoutParams)LayoutParameters).BottomMargin
                    );

                    ((LayoutParams)LayoutParameters).SetMargins(0,0,0,0);
                }
                catch (Exception e) { }
                
                // Render Menu
                if (MenuItemsContainer != null)
                {
                    // Attached before any entry is built.
                    AddView(MenuItemsContainer);
                }

                // Entries are added through AddMenuItem in array order, so the array order becomes
                // the display order.
                MenuItemsList = new List<MenuItem>();
                MenuItemsDictionary = new Dictionary<String, MenuItem>();
                if (MenuItems != null)
                {
                    // Each element is cast to JObject, so an element of the array that is not an
                    // object throws InvalidCastException.
                    foreach (JObject menuItemObj in MenuItems)
                    {
                        AddMenuItem(menuItemObj);
                    }
                }
                
                // Set only after all initial entries exist, so AddMenuItem does not run a layout
                // pass for each of them; the subclass runs one pass afterwards.
                Initialized = true;
            }
        }

        public void AddMenuItem(JObject item)
        {
            // Uses the count before the entry is added; with 7 entries already present, 7 % 5 + 1
            // = 3, so the new entry uses Item3 and CountBackground3. Numbers of existing entries
            // are not recalculated when entries are removed.
            Int32 itemNumber = ((MenuItemsList.Count) % UniqueItemClasses) + 1;
            // A missing "id" produces ids such as "_menuItem1", then "_menuItem2"; a missing
            // "name" or "value" leaves the field null.
            MenuItem menuItem = new MenuItem {
                Id          = (item["id"] != null ? (String)item["id"] : "_menuItem" + (Ids += 1)),
                Name        = (String)item["name"],
                Value       = (String)item["value"],
                Attributes  = new Dictionary<String, Object>(),
                ItemNumber  = itemNumber
            };

            //Create an attribute dictionary from the JSON
            foreach (KeyValuePair<String, JToken> pair in item)
            {
                // Every JSON property is copied, including id, name and icon.
                menuItem.Attributes.Add(pair.Key, item[pair.Key].ToObject<Object>());
            }

            //Create the container
            menuItem.Element = new MenuItemElement(this.Context);
            if (item["tag"] != null)
            {
                // The tag must convert to an integer; otherwise the cast throws.
                menuItem.Element.Tag = (int)item["tag"];
            }
            // Combines the shared Item styles with this entry's numbered variant, resolved against
            // the container when there is one and against the menu otherwise.
            quanerel.Core.MobileApp.StyleManager.ApplyStyles(menuItem.Element, StyleNames["Item"] + " " + StyleNames["Item" + itemNumber], MenuItemsContainer != null ? MenuItemsContainer : this);
            // Without a styled background the entry's default is transparent, so a selected
            // colour set later is not taken as the colour to restore on deselect.
            if (!menuItem.Element.DefaultBackgroundColorSet)
            {
                menuItem.Element.DefaultBackgroundColor = Color.Transparent;
            }
            
            //Create the icon if available
            if (item["icon"] != null || item["glyphIcon"] != null)
            {
                // When both "glyphIcon" and "icon" are given, only the glyph is created.
                if (item["glyphIcon"] != null)
                {
                    menuItem.GlyphIcon = new MenuItemGlyphIcon(this.Context) { Text = quanerel.Core.MobileApp.StyleManager.Glyph((String)item["glyphIcon"]) };
                    quanerel.Core.MobileApp.StyleManager.ApplyStyles(menuItem.GlyphIcon, "GlyphIcon " + StyleNames["Icon"], menuItem.Element);
                    // Records the colour left after styling as the one to restore on deselect,
                    // replacing anything the styles may have recorded.
                    menuItem.GlyphIcon.DefaultTextColor = new Color(menuItem.GlyphIcon.CurrentTextColor);
                    menuItem.Element.AddView(menuItem.GlyphIcon);
                }
                else if (item["icon"] != null)
                {
                    menuItem.Icon = new MenuItemIcon(this.Context);
                    // The drawable path is the Icon style's ImageContainer value followed by the
                    // icon name. Because this is the first SetImageDrawable call, the drawable
                    // also becomes the icon's DefaultImage.
                    menuItem.Icon.SetImageDrawable(norreVan.Utilities.ImageUtilities.GetDrawable((String)quanerel.Core.MobileApp.StyleManager.Get(StyleNames["Icon"],"ImageContainer") + (String)item["icon"]));
                    quanerel.Core.MobileApp.StyleManager.ApplyStyles(menuItem.Icon, StyleNames["Icon"], menuItem.Element);
                    menuItem.Element.AddView(menuItem.Icon);
                }
            }

            //Create the text if available
            menuItem.Text = new TextView(this.Context) { Text = menuItem.Name };
            // The text is always created, even when the name is null.
            quanerel.Core.MobileApp.StyleManager.ApplyStyles(menuItem.Text, StyleNames["Text"], menuItem.Element);
            menuItem.Element.AddView(menuItem.Text);

            //Create the count if available
            if (item["count"] != null)
            {
                 // The badge container combines the CountBackground styles, this entry's numbered
                 // variant and the Count styles.
                 RelativeLayout countElementContainer = new RelativeLayout(this.Context);
                 Dictionary<String, Object> countElementContainerStyles = quanerel.Core.MobileApp.StyleManager.ApplyStyles(countElementContainer, StyleNames["CountBackground"] + " " + StyleNames["CountBackground" + itemNumber] + " " + StyleNames["Count"], menuItem.Element);
                 // Whatever size the styles gave, the badge's width is forced to wrap its content.
                 if (countElementContainer.LayoutParameters == null)
                 {
                     countElementContainer.LayoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
                 }
                 else
                 {
                     ((LayoutParams)countElementContainer.LayoutParameters).Width = LayoutParams.WrapContent;
                 }
                // With Position AFTER, the text is made to wrap and the badge is moved to just
                // right of it. For example, a badge margin of 4, a text margin of 10 and a text
                // width of 60 give a badge left margin of 74.
                if (countElementContainerStyles.ContainsKey("Position") && ((String)countElementContainerStyles["Position"]).ToUpper() == "AFTER")
                {
                    ((LayoutParams)menuItem.Text.LayoutParameters).Width = LayoutParams.WrapContent;
                    ((LayoutParams)countElementContainer.LayoutParameters).LeftMargin = ((LayoutParams)countElementContainer.LayoutParameters).LeftMargin + ((LayoutParams)menuItem.Text.LayoutParameters).LeftMargin + LayoutHelper.GetTextSize(menuItem.Text).Width;
                }
                menuItem.Element.AddView(countElementContainer);
                // Only entries whose JSON had "count" get a CountElement, so UpdateCounts can
                // change only those entries.
                menuItem.CountElement = new TextView(this.Context) { Text = (String)item["count"] };
                quanerel.Core.MobileApp.StyleManager.ApplyStyles(menuItem.CountElement, StyleNames["CountText"], countElementContainer);
                // The count text is always made to wrap in both directions.
                if (menuItem.CountElement.LayoutParameters == null)
                {
                    menuItem.CountElement.LayoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
                }
                else
                {
                    ((LayoutParams)menuItem.CountElement.LayoutParameters).Width = LayoutParams.WrapContent;
                    ((LayoutParams)menuItem.CountElement.LayoutParameters).Height = LayoutParams.WrapContent;
                }
                countElementContainer.AddView(menuItem.CountElement);
            }

            //Create the chevron
            TextView chevron = new TextView(this.Context);
            // The chevron is always added; its look comes only from the GlyphIcon, ChevronRight
            // and Arrow styles.
            quanerel.Core.MobileApp.StyleManager.ApplyStyles(chevron, "GlyphIcon GlyphIcon.ChevronRight " + StyleNames["Arrow"], menuItem.Element);
            menuItem.Element.AddView(chevron);

            //Create the selection button
            Button menuItemButton = new Button(this.Context);
            // Fills the entry and is added last, so it is drawn on top and receives touches across
            // the whole entry.
            menuItemButton.LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            quanerel.Core.MobileApp.StyleManager.ApplyStyles(menuItemButton, StyleNames["TouchUp"]);
            menuItem.Element.AddView(menuItemButton);
            menuItemButton.Touch += (sender, e) =>
            {
                // A press applies the TouchDown style, and a release or cancel restores TouchUp;
                // the TouchUp style is restored even when the press was ignored.
                if (e.Event.Action == MotionEventActions.Down)
                {                    
                    // Reselectable is checked first, so when it is true the current selection is
                    // not consulted.
                    if (Reselectable || menuItem.Id != SelectedItem.Id)
                    {
                        quanerel.Core.MobileApp.StyleManager.ApplyStyles(menuItemButton, StyleNames["TouchDown"]);
                    }
                }
                else if (e.Event.Action == MotionEventActions.Cancel || e.Event.Action == MotionEventActions.Up)
                {
                    quanerel.Core.MobileApp.StyleManager.ApplyStyles(menuItemButton, StyleNames["TouchUp"]);
                }
                
                // Leaving the event unhandled lets the button carry on with its own touch
                // processing, which is what raises Click.
                e.Handled = false;
            };
            menuItemButton.Click += (sender, e) =>
            {
                if (Reselectable || menuItem.Id != SelectedItem.Id)
                {
                    // The selection changes before Select fires, so handlers receive the new entry
                    // as the sender.
                    UpdatedSelectedItem(menuItem);
                    OnSelect(e);
                }
            };
           
            //Track the menu item
            MenuItemsList.Add(menuItem);
            // A duplicate id throws here, after the entry has already been appended to the list.
            MenuItemsDictionary.Add(menuItem.Id, menuItem);

            //Select the item if it is marked as selected
            if (item["selected"] != null && (Boolean)item["selected"])
            {
                // When several entries are marked "selected", each one replaces the previous, so
                // the last one wins.
                UpdatedSelectedItem(menuItem);
            }

            //Layout the menu items, if we've been initialized
            if (Initialized)
            {
               // After Render, each added entry triggers a full layout pass.
               LayoutMenuItems();
            }
        }

        /// <summary>
        /// Detaches the view from whatever parent holds it, then drops the entry from both
        /// collections and lays the rest out again.
        /// </summary>
        public void RemoveMenuItem(MenuItem item)
        {
            //Remove it from the layout
            if (item.Element.Parent != null)
            {
                ((ViewGroup)item.Element.Parent).RemoveView(item.Element);
            }

            //Remove it from tracking
            MenuItemsList.Remove(item);
            // Removal is by Id, so the dictionary lookup matches the key the entry was added
            // under.
            MenuItemsDictionary.Remove(item.Id);

            //Layout the menu items, if we've been initialized
            if (Initialized)
            {
               LayoutMenuItems();
            }
        }

        /// <summary>
        /// Does nothing when the entry is already selected. Otherwise it restores the old entry's
        /// default glyph colour or image and its default background, then applies the selected
        /// colours to the new entry.
        /// </summary>
        public void UpdatedSelectedItem(MenuItem menuItem)
        {
            if (menuItem.Id != SelectedItem.Id)
            {
                //Clear the currently selected item
                if (SelectedItem.Element != null)
                {
                    //Update the icon (if it exists)
                    if (SelectedItem.GlyphIcon != null)
                    {
                        // DefaultTextColor was recorded in AddMenuItem after styling.
                        SelectedItem.GlyphIcon.SetTextColor(SelectedItem.GlyphIcon.DefaultTextColor);
                    }
                    else if (SelectedItem.Icon != null)
                    {
                        SelectedItem.Icon.SetImageDrawable(SelectedItem.Icon.DefaultImage);
                    }

                    //Set the background back to normal
                    SelectedItem.Element.SetBackgroundColor(SelectedItem.Element.DefaultBackgroundColor);
                }

                //Set the new selected item;
                SelectedItem = menuItem;                    
 
                //Enable the selection styles                
                if (SelectedImageColorSet)
                {
                    // As in AddMenuItem, a glyph icon takes precedence over an image icon.
                    if (menuItem.GlyphIcon != null)
                    {
                        // An entry's own selected colour is kept; otherwise it is copied from the
                        // menu-wide colour the first time the entry is selected.
                        if (!menuItem.GlyphIcon.SelectedTextColorSet)
                        {
                            menuItem.GlyphIcon.SelectedTextColor = SelectedImageColor;
                        }
                        menuItem.GlyphIcon.SetTextColor(menuItem.GlyphIcon.SelectedTextColor);
                    }
                    else if (menuItem.Icon != null)
                    {
                        if (menuItem.Icon.SelectedImage == null)
                        {
                            // The tinted image is built once from the default image and then
                            // reused; showing it does not replace DefaultImage, which is already
                            // set.
                            menuItem.Icon.SelectedImage = norreVan.Utilities.ImageUtilities.ApplyMaskColor(menuItem.Icon.DefaultImage, SelectedImageColor);
                        }
                        menuItem.Icon.SetImageDrawable(menuItem.Icon.SelectedImage);
                    }
                }
                if (SelectedBackgroundColorSet)
                {
                    // An entry's own selected background is kept; otherwise it is copied from the
                    // menu-wide value once.
                    if (!menuItem.Element.SelectedBackgroundColorSet)
                    {
                        menuItem.Element.SelectedBackgroundColor = SelectedBackgroundColor;
                    }
                    menuItem.Element.SetBackgroundColor(menuItem.Element.SelectedBackgroundColor);
                }
            }
        }

        /// <summary>
        /// Unknown ids return default(MenuItem) rather than throwing.
        /// </summary>
        public MenuItem GetMenuItem(String id)
        {
            if (MenuItemsDictionary.ContainsKey(id))
            {
                return MenuItemsDictionary[id];
            }
            else
            {
                return default(MenuItem);
            }
        }

        /// <summary>
        /// The base pass does nothing, so in a plain Menu the entry views are never attached to any
        /// view.
        /// </summary>
        public virtual void LayoutMenuItems() { }

        protected void OnSelect(EventArgs eventArgs)
        {
            if (Select != null)
            {
                // The sender is the selected entry, not the menu.
                Select(SelectedItem, eventArgs);
            }
        }
        
        /// <summary>
        /// Keys are entry ids. Unknown ids and entries without a count badge are skipped, and the
        /// text is set only when it differs; for example, {"inbox": 3} sets the inbox badge to "3".
        /// </summary>
        public virtual void UpdateCounts(JObject counts)
        {
            foreach(KeyValuePair<String, JToken> count in counts)
            {
                if (MenuItemsDictionary.ContainsKey(count.Key))
                {
                    TextView countElement = MenuItemsDictionary[count.Key].CountElement;
                    if (countElement != null && countElement.Text != count.Value.ToString())
                    {
                        countElement.Text = count.Value.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Passes the opposite of Showing; the base overload ignores it.
        /// </summary>
        public virtual void Toggle()
        {
            Toggle(!Showing);
        }

        public virtual void Toggle(Boolean showMenu)
        {
        }
    }

    /// <summary>
    /// Remembers the first background colour it receives, whether from styles or from code, as the
    /// colour to restore when the entry is deselected.
    /// </summary>
    public class MenuItemElement : RelativeLayout
    {
        private Color defaultBackgroundColor;
        public Boolean DefaultBackgroundColorSet = false;
        public Color DefaultBackgroundColor { 
            get { return defaultBackgroundColor; }
            set {
                defaultBackgroundColor = value;
                DefaultBackgroundColorSet = true;
            }
        }
        
        private Color selectedBackgroundColor;
        public Boolean SelectedBackgroundColorSet = false;
        public Color SelectedBackgroundColor { 
            get { return selectedBackgroundColor; }
            set {
                selectedBackgroundColor = value;
                SelectedBackgroundColorSet = true;
            }
        }
        
        public MenuItemElement(Context context) : base(context)
        {
        }

        public override void SetBackgroundColor (Color color)
        {
            base.SetBackgroundColor (color);
            // Only the first colour is recorded, so later selected colours do not replace the
            // default.
            if (!DefaultBackgroundColorSet)
            {
                DefaultBackgroundColor = color;
            }
        }

    }

    /// <summary>
    /// The first drawable it receives becomes DefaultImage, which is used both to restore the icon
    /// on deselect and as the source of the tinted selected image.
    /// </summary>
    public class MenuItemIcon : ImageView
    {
        public Drawable DefaultImage;
        public Drawable SelectedImage;
        
        public MenuItemIcon(Context context) : base(context)
        {
        }
        
        public override void SetImageDrawable(Drawable drawable)
        {
            base.SetImageDrawable(drawable);
            if (DefaultImage == null)
            {
                // Later drawables, including the tinted selected one, leave DefaultImage
                // unchanged.
                DefaultImage = drawable;
            }
        }
    }

    /// <summary>
    /// Hides Android's TextView within this namespace, so every TextView created in these files is
    /// this class. It can shrink its text to fit its measured box.
    /// </summary>
    public class TextView : global::Android.Widget.TextView
    {
        private Boolean autoFitText = false;
        /// <summary>
        /// A reentrancy guard: the fit loop calls SetTextSize, which calls FitText again and would
        /// otherwise record the shrunken size as the original.
        /// </summary>
        private Boolean AutoFittingText = false;
        private Android.Util.ComplexUnitType OriginalTextSizeUnit;
        /// <summary>
        /// The size last set from outside; fitting always scales down from it, and turning
        /// AutoFitText off restores it.
        /// </summary>
        private float OriginalTextSize;
        
        public Boolean AutoFitText { 
            get { return autoFitText; }
            set {
                if (autoFitText != value)
                {
                    autoFitText = value;
                    
                    if (autoFitText)
                    {
                        FitText();
                    }
                    else
                    {
                        // Turning fitting off puts back the size that was last set from outside.
                        SetTextSize(OriginalTextSizeUnit, OriginalTextSize);
                    }
                }
            }
        }
        
        public TextView(Context context) : base(context)
        {
            // The size the view starts with (the theme's) is the baseline until one is set.
            OriginalTextSizeUnit = Android.Util.ComplexUnitType.Px;
            // TextSize reports pixels, which is why the unit recorded with it is Px.
            OriginalTextSize = TextSize;
        }

        protected override void OnTextChanged(Java.Lang.ICharSequence text, int startRange, int lengthBefore, int lengthAfter)
        {
            base.OnTextChanged(text, startRange, lengthBefore, lengthAfter);

            // Every text change triggers a refit.
            FitText();
        }

        protected override void OnSizeChanged(int width, int height, int oldWidth, int oldHeight)
        {
            base.OnSizeChanged(width, height, oldWidth, oldHeight);

            // Refits only when the width or height has actually changed.
            if (width != oldWidth || height != oldHeight)
            {
                FitText();
            }
        }

        public override void SetTextSize(Android.Util.ComplexUnitType unit, float size)
        {
            base.SetTextSize(unit, size);

            // Sizes set by the fit loop are not recorded as the original size.
            if (!AutoFittingText)
            {
                OriginalTextSizeUnit = unit;
                OriginalTextSize = size;
            }
            
            // A size set from outside is refitted at once, so with auto-fit on it can shrink
            // immediately.
            FitText();
        }
        
        private void FitText()
        {
            // Runs only when fitting is enabled, no fit is already in progress and the text is not
            // blank.
            if (AutoFitText && !AutoFittingText && Text != null && Text.Trim() != "")
            {
                AutoFittingText = true;
                
                // The available box is the measured size minus padding; before the first measure
                // this is not positive and nothing is changed.
                System.Drawing.Size MaxSize = new System.Drawing.Size(MeasuredWidth - this.PaddingLeft - this.PaddingRight, MeasuredHeight - this.PaddingTop - this.PaddingBottom);
                if (MaxSize.Width > 0 && MaxSize.Height > 0)
                {
                    System.Drawing.Size TextSize = LayoutHelper.GetTextSize(this);
                    float size = OriginalTextSize;
                    // Runs up to five rounds, each scaling the size by the tighter of the width
                    // and height ratios and then re-measuring. For example, text measuring 200x40
                    // in a 150x50 box scales by min(0.75, 1.25) = 0.75, so a size of 20 becomes
                    // 15.
                    for(int i = 0; i < 5 && (TextSize.Width > MaxSize.Width || TextSize.Height > MaxSize.Height); i++)
                    {
                        size *= Math.Min((float)MaxSize.Width / (float)TextSize.Width, (float)MaxSize.Height / (float)TextSize.Height);
                        SetTextSize(OriginalTextSizeUnit, size);
                        TextSize = LayoutHelper.GetTextSize(this);
                    }
                }
                
                AutoFittingText = false;
            }
        }
    }

    /// <summary>
    /// A text-based icon that remembers its first text colour as the default and can hold a
    /// separate selected colour.
    /// </summary>
    public class MenuItemGlyphIcon : TextView
    {
        private Color defaultTextColor;
        public Boolean DefaultTextColorSet = false;
        public Color DefaultTextColor { 
            get { return defaultTextColor; }
            set {
                defaultTextColor = value;
                DefaultTextColorSet = true;
            }
        }
        
        private Color selectedTextColor;
        public Boolean SelectedTextColorSet = false;
        public Color SelectedTextColor { 
            get { return selectedTextColor; }
            set {
                selectedTextColor = value;
                SelectedTextColorSet = true;
            }
        }
        
        public MenuItemGlyphIcon(Context context) : base(context)
        {
        }
        
        public override void SetTextColor(Color color)
        {
            base.SetTextColor(color);
            // Only the first colour is recorded; AddMenuItem later overwrites it with the colour
            // left after styling.
            if (!DefaultTextColorSet)
            {
                DefaultTextColor = color;
            }
        }
    }
}
