/*
 * Data holder tying an id, screen and content strings and options dictionary to a SubScreen
 * fragment and a FlyOutMenu.
 */
using System.Collections.Generic;

using quanerel.norreVan.Widget;

namespace quanerel.norreVan.Screen
{
    public struct SubScreenReference
    {
        public int Id;
        public string Screen;
        public string Content;
        public Dictionary<string, object> Options;

        public SubScreen Fragment;
        public FlyOutMenu NavigationMenu;
    }
}
