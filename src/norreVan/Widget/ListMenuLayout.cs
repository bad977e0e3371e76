/*
 * Two-value enum naming Vertical or Horitonzal list menu layouts.
 */
namespace quanerel.norreVan.Widget
{
    public enum ListMenuLayout
    {
        Vertical,
        Horitonzal
    }
}
