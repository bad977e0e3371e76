/*
 * Lays menu entries out in a single row or column inside a LinearLayout, separating each entry
 * after the first with a margin read from the Item styles. Render creates the container before the
 * base class attaches it and builds the entries, then runs one layout pass. Changing ItemLayout
 * after that clears the old margins, switches the container's orientation and lays the entries out
 * again.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using static quanerel.Core.MobileApp;

namespace quanerel.norreVan.Widget
{
    public class ListMenu : Menu
    {
        /// <summary>
        /// Before Render this only decides the orientation the container is created with.
        /// </summary>
        private ListMenuLayout itemLayout;
        public ListMenuLayout ItemLayout { 
            get { return itemLayout; }
            set {
                // Entries after the first carry the old orientation's spacing as a margin; it is
                // taken off before they are laid out the other way.
                if (Initialized && itemLayout != value)
                {
                    // Starts at 1 because the first entry never receives a spacing margin.
                    for (int i = 1; i < MenuItemsList.Count; i++)
                    {
                        // itemLayout still holds the previous value here, so the margin cleared is
                        // the one the old orientation set.
                        if (itemLayout == ListMenuLayout.Horitonzal)
                            ((LinearLayout.LayoutParams)MenuItemsList[i].Element.LayoutParameters).LeftMargin = 0;
                        else
                            ((LinearLayout.LayoutParams)MenuItemsList[i].Element.LayoutParameters).TopMargin = 0;
                    }
                }
                itemLayout = value;
                if (Initialized)
                {
                    ((LinearLayout)MenuItemsContainer).Orientation = ItemLayout == ListMenuLayout.Horitonzal ? Orientation.Horizontal : Orientation.Vertical;
                    // Entries already in the container stay where they are, so this pass only sets
                    // the margin for the new orientation.
                    LayoutMenuItems();
                }
            }
        }

        public ListMenu(Activity activity, JArray menuItems) : base(activity, menuItems)
        {
        }

        public override void Render(ViewGroup parent)
        {
            // The container must exist before base.Render, which attaches it to this view only
            // when it is non-null and then builds the entries.
            if (MenuItemsContainer == null)
            {
                MenuItemsContainer = new LinearLayout(this.Context);
                MenuItemsContainer.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                ((LinearLayout)MenuItemsContainer).Orientation = ItemLayout == ListMenuLayout.Horitonzal ? Orientation.Horizontal : Orientation.Vertical;
            }

            // The base build runs only on the first call; on later calls only the layout pass
            // below does anything.
            base.Render(parent);
            // Initialized was still false while base.Render added the entries, so AddMenuItem
            // never laid them out; this call places them.
            LayoutMenuItems();
        }

        public override void LayoutMenuItems()
        {
            Int32 spacing = 0;
            if (ItemLayout == ListMenuLayout.Horitonzal)
            {
                // The spacing comes from the combined Item style names for the current orientation
                // and is cast to Int32.
                spacing = (Int32)StyleManager.Get(StyleNames["Item"], "HorizontalSpacing", 0);
            }
            else
            {
                spacing = (Int32)StyleManager.Get(StyleNames["Item"], "VerticalSpacing", 0);
            }

            for (int i = 0; i < MenuItemsList.Count; i++)
            {
                MenuItem menuItem = MenuItemsList[i];
                // The first entry is never given a spacing margin. For example, three horizontal
                // entries with HorizontalSpacing 8 get left margins of 8 on the second and third
                // only.
                if (i != 0)
                {
                    
                    if (ItemLayout == ListMenuLayout.Horitonzal)
                    {
                        ((LinearLayout.LayoutParams)menuItem.Element.LayoutParameters).LeftMargin = spacing;
                    }
                    else
                    {
                        ((LinearLayout.LayoutParams)menuItem.Element.LayoutParameters).TopMargin = spacing;
                    }
                }
                // Entries that already have a parent are skipped, so repeated passes only update
                // margins and append newly added entries at the end.
                if (menuItem.Element.Parent == null)
                {
                    MenuItemsContainer.AddView(menuItem.Element);
                }
            }
        }
    }
}
