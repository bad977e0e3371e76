/*
 * Pairs an image path and pixel width and height with a Bitmap.
 */
using Android.Graphics;

namespace quanerel.norreVan.Utilities
{
    public struct ImageReference
    {
        public string Path;

        public int Width;
        public int Height;

        public Bitmap Image;
    }
}
