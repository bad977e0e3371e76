/*
 * Lays menu items out in a grid with a fitted number of centred columns, and makes the grid as
 * tall as its content so every row shows without inner scrolling. Render creates the GridView
 * subclass once, then calls the base render, then LayoutMenuItems. LayoutMenuItems reads the item
 * width and spacing from the "Item" style, configures the grid, and attaches an adapter that
 * returns each MenuItem's already built Element. The subclass records the column width and spacing
 * from its setters so OnMeasure can compute centring padding, cached per screen orientation.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Util;

using Newtonsoft.Json.Linq;


using quanerel.norreVan.Screen;
using quanerel.Core;
using static quanerel.Core.MobileApp;
using quanerel.Core.Utilities;

namespace quanerel.norreVan.Widget
{
    /// <summary>
    /// A menu component that uses a GridView as its backing UI.
    /// </summary>
    public class GridMenu : Menu
    {
        public GridMenu(Activity activity, JArray menuItems) : base(activity, menuItems) { }

        public override void Render(ViewGroup parent)
        {
            // The grid is built once; later Render calls reuse it and only lay the items out
            // again.
            if (MenuItemsContainer == null)
            {
                MenuItemsContainer = new GridMenuGridView(Context);
                MenuItemsContainer.LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            }           

            base.Render(parent);

            LayoutMenuItems();
        }


        public override void LayoutMenuItems()
        {
            // Get the item dimensions
            var itemSize = quanerel.Core.CoreGlobals.GridItemSize;

            // The style value overrides the global default width; the columns are later set to
            // this width.
            itemSize.Width = (int)MobileApp.StyleManager.Get(StyleNames["Item"], "Width", itemSize.Width);

            var itemSpacing = (int)MobileApp.StyleManager.Get(StyleNames["Item"], "CellSpacing", CoreGlobals.GridItemSpacing);

            // Prepare the grid properties
            MenuItemsContainer.SetPadding(0, 0, 0, 0);
            ((GridView)MenuItemsContainer).NumColumns = GridView.AutoFit; // Set this first
            ((GridView)MenuItemsContainer).StretchMode = StretchMode.NoStretch;
            ((GridView)MenuItemsContainer).OverScrollMode = Android.Views.OverScrollMode.Never;
            ((GridView)MenuItemsContainer).SetGravity(GravityFlags.Center);

            ((GridView)MenuItemsContainer).SetColumnWidth(itemSize.Width);
            ((GridView)MenuItemsContainer).SetVerticalSpacing(itemSpacing);
            ((GridView)MenuItemsContainer).SetHorizontalSpacing(itemSpacing);

            // Assign the adapter
            ((GridView)MenuItemsContainer).Adapter = new GridMenuAdapter(MenuItemsList);

            // Release unused memory
            GC.Collect(0);
        }

        private class GridMenuGridView : GridView
        {
            private int ColumnWidth;
            private int HorizontalSpacing;

            public GridMenuGridView(Context context) : base(context) { Padding = new Dictionary<Android.Content.Res.Orientation, int>(); }

            /// <summary>
            /// The width is recorded here because OnMeasure needs it to work out how many columns
            /// fit.
            /// </summary>
            public override void SetColumnWidth(int width)
            {
                base.SetColumnWidth(width);
                ColumnWidth = width;
            }

            /// <summary>
            /// The spacing is recorded here for the same column-count calculation in OnMeasure.
            /// </summary>
            public override void SetHorizontalSpacing(int spacing)
            {
                base.SetHorizontalSpacing(spacing);
                HorizontalSpacing = spacing;
            }

            /// <summary>
            /// Side padding per orientation, so it is calculated once for portrait and once for
            /// landscape.
            /// </summary>
            Dictionary<Android.Content.Res.Orientation, int> Padding;

            /// <summary>
            /// Measuring with an AT_MOST height of Int32.MaxValue &gt;&gt; 7 (16777215) lets the
            /// grid take its full content height. Writing that height into LayoutParameters then
            /// stops the grid from scrolling on its own.
            /// </summary>
            protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            {
                // Adjust the height to show all items
                base.OnMeasure(widthMeasureSpec, MeasureSpec.MakeMeasureSpec(Int32.MaxValue >> 7, MeasureSpecMode.AtMost));
                LayoutParameters.Height = MeasuredHeight;

                // Center the columns
                if (!Padding.ContainsKey(HomeScreen.Instance.Resources.Configuration.Orientation))
                {
                    // Calculate the proper number of columns
                    var columns = (int)Math.Floor((double)( MeasuredWidth / (ColumnWidth + (HorizontalSpacing * 2)) ));
                    // The leftover width is split between the two sides.
                    Padding.Add(HomeScreen.Instance.Resources.Configuration.Orientation, (MeasuredWidth - (columns * (ColumnWidth + (HorizontalSpacing * 2)))) / 2);
                }

                // For example, a width of 1080 with columns of 300 and spacing 20 gives cells of
                // 340 and floor(1080 / 340) = 3 columns. The leftover 60 is split into 30 on each
                // side. Padding is reset only when the left padding differs, which avoids repeated
                // SetPadding calls on every measure.
                if (PaddingLeft != Padding[HomeScreen.Instance.Resources.Configuration.Orientation])
                {
                    SetPadding(Padding[HomeScreen.Instance.Resources.Configuration.Orientation], 0, Padding[HomeScreen.Instance.Resources.Configuration.Orientation], 0);
                }
                
            }
        }

        /// <summary>
        /// Serves prebuilt views from the menu item list. GetItem and GetItemId are not meaningful
        /// here and return null and 0.
        /// </summary>
        private class GridMenuAdapter : BaseAdapter
        {
            List<MenuItem> MenuItems;

            public GridMenuAdapter(List<MenuItem> menuItems)
            {
                this.MenuItems = menuItems;
            }

            public override int Count
            {
                get { return MenuItems.Count; }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }

            public override long GetItemId(int position)
            {
                return 0;
            }

            public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
            {
                // Return the item if the recycled view is already this position's item
                if (convertView != null && convertView == MenuItems[position].Element) return convertView;

                // Copies the element's width and height into AbsListView.LayoutParams, the
                // parameter type GridView expects on its children, before handing the view back.
                MenuItems[position].Element.LayoutParameters = new AbsListView.LayoutParams(MenuItems[position].Element.LayoutParameters);

                return MenuItems[position].Element;
            }            
        }
    }
}
