/*
 * Value holder for one selectable entry: name, value, icons, selected flag.
 */
namespace quanerel.Core.Managers
{
    public struct LovItem
    {
        public string Name;
        public string Value;
        public string Icon;
        public string GlyphIcon;
        public bool Selected;
    }
}
