/*
 * Value holder for one menu entry: id, name and value strings, its element, icon, glyph icon and
 * text views, count view, attribute dictionary and item number.
 */
using System.Collections.Generic;

using Android.Widget;

namespace quanerel.norreVan.Widget
{
    public struct MenuItem
    {
        public string Id;
        public string Name;
        public string Value;

        public MenuItemElement Element;
        public MenuItemIcon Icon;
        public MenuItemGlyphIcon GlyphIcon;
        public TextView Text;
        public TextView CountElement;

        public Dictionary<string, object> Attributes;

        public int ItemNumber;
    }
}
