/*
 * Lists five caching modes: none, normal, persist, and refresh variants.
 */
namespace quanerel.Core
{
    public enum CachingMode
    {
        None,
        Normal,
        Persist,
        NormalRefresh,
        PersistRefresh
    }
}
