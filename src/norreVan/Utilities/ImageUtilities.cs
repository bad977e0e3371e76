/*
 * Reads image files into bitmaps or drawables, works out a display size for an image under a
 * chosen fit rule, converts between Bitmap and Drawable, encodes images as PNG bytes and tints
 * them with a multiply filter. The Info overloads wrap an image and its computed size in an
 * ImageReference, and all of them do the size math in the private Scale method. Overloads that
 * take a path read the bytes through FileUtilities.Read first. Missing desired sizes default to
 * -1, which Scale treats as "use the actual size".
 */
using System;
using System.IO;
using System.Linq;

using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using static quanerel.Core.MobileApp;
using quanerel.Core.Utilities;


namespace quanerel.norreVan.Utilities
{
    /// <summary>
    /// A set of static helper methods to assist with common ImageUtilities-related tasks.
    /// </summary>
    public static class ImageUtilities
    {
        /// <summary>
        /// Returns null when the file could not be read, or when BitmapFactory cannot decode the
        /// bytes.
        /// </summary>
        public static Bitmap GetBitmap(string path)
        {
            byte[] imageBytes = FileUtilities.Read(path);
            if (imageBytes != null)
            {
                return BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
            }
            return null;
        }

        public static Drawable GetDrawable(string path)
        {
            byte[] imageBytes = FileUtilities.Read(path);
            if (imageBytes != null)
            {
                // The bytes are wrapped in a memory stream because Drawable.CreateFromStream
                // decodes from a stream. The source name is passed as null.
                return Drawable.CreateFromStream(new MemoryStream(imageBytes), null);                
            }
            return null;
        }

        /// <summary>
        /// With no target size and MAXIMUM, Scale leaves the actual width and height unchanged.
        /// </summary>
        public static ImageReference Info(Bitmap image)
        {
            return Info(image, -1, -1, "MAXIMUM");
        }

        public static ImageReference Info(Bitmap image, int desiredWidth, int desiredHeight)
        {
            return Info(image, desiredWidth, desiredHeight, "MAXIMUM");
        }

        public static ImageReference Info(Bitmap image, int desiredWidth, int desiredHeight, string desiredDimensionType)
        {
            // Get image info
            var imageRef = new ImageReference();
            imageRef.Image = image;

            // Unlike the path overload, there is no null check here, so image must be non-null.
            var scaleSize = Scale(image.Width, image.Height, desiredWidth, desiredHeight, desiredDimensionType);
            imageRef.Width = scaleSize[0];
            imageRef.Height = scaleSize[1];

            return imageRef;
        }

        public static ImageReference Info(string path)
        {
            return Info(path, -1, -1);
        }

        public static ImageReference Info(string path, int desiredWidth, int desiredHeight)
        {
            return Info(path, desiredWidth, desiredHeight, "MAXIMUM");
        }

        public static ImageReference Info(string path, int desiredWidth, int desiredHeight, string desiredDimensionType)
        {
            // Get image info
            var imageRef = new ImageReference();
            // Path is recorded even when loading fails, so the caller still knows which file was
            // requested.
            imageRef.Path = path;
            imageRef.Image = GetBitmap(path);
            // A missing or undecodable file gives a reference without an image or size.
            if (imageRef.Image == null) return imageRef;

            var scaleSize = Scale(imageRef.Image.Width, imageRef.Image.Height, desiredWidth, desiredHeight, desiredDimensionType);
            imageRef.Width = scaleSize[0];
            imageRef.Height = scaleSize[1];

            return imageRef;
        }

        /// <summary>
        /// Returns {width, height}. A desired size of zero or less is replaced by the actual size,
        /// and the type name is matched case-insensitively. Every fit rule except the last keeps
        /// the aspect ratio by using the smaller of the two ratios.
        /// </summary>
        private static int[] Scale(int actualWidth, int actualHeight, int desiredWidth, int desiredHeight, string desiredDimensionType)
        {
            int[] dims = new int[] { actualWidth, actualHeight };
            desiredWidth = (desiredWidth <= 0 ? actualWidth : desiredWidth);
            desiredHeight = (desiredHeight <= 0 ? actualHeight : desiredHeight);

            // MAXIMUM only shrinks. For example, 400x200 limited to 100x100 uses min(0.25, 0.5) =
            // 0.25 and gives 100x50; an image already inside the box is unchanged.
            if (desiredDimensionType.ToUpper() == "MAXIMUM")
            {
                if (actualWidth > desiredWidth || actualHeight > desiredHeight)
                {
                    var scaleSize = Math.Min((float)desiredWidth / actualWidth, (float)desiredHeight / actualHeight);

                    dims[0] = (int)Math.Round(actualWidth * scaleSize);
                    dims[1] = (int)Math.Round(actualHeight * scaleSize);
                }
            }
            else if (desiredDimensionType.ToUpper() == "MINIMUM")
            {
                // MINIMUM scales only when a side is below target, but it still uses the smaller
                // ratio. For example, 50x100 against 100x100 gives min(2, 1) = 1, so the image
                // stays 50x100.
                if (actualWidth < desiredWidth || actualHeight < desiredHeight)
                {
                    var scaleSize = Math.Min((float)desiredWidth / actualWidth, (float)desiredHeight / actualHeight);

                    dims[0] = (int)Math.Round(actualWidth * scaleSize);
                    dims[1] = (int)Math.Round(actualHeight * scaleSize);
                }
            }
            else if (desiredDimensionType.ToUpper() == "EXACT MAINTAIN ASPECT")
            {
                // EXACT MAINTAIN ASPECT fits the image inside the box in both directions. For
                // example, 50x25 into 100x100 uses min(2, 4) = 2 and gives 100x50.
                if (actualWidth != desiredWidth || actualHeight != desiredHeight)
                {
                    var scaleSize = Math.Min((float)desiredWidth / actualWidth, (float)desiredHeight / actualHeight);

                    dims[0] = (int)Math.Round(actualWidth * scaleSize);
                    dims[1] = (int)Math.Round(actualHeight * scaleSize);
                }
            }
            else
            {
                // Any other type returns the desired size exactly, stretching the image if the
                // ratios differ.
                dims[0] = desiredWidth;
                dims[1] = desiredHeight;
            }

            return dims;
        }

        /// <summary>
        /// A BitmapDrawable returns its underlying Bitmap. Any other drawable is drawn onto a new
        /// ARGB_8888 bitmap of its intrinsic size.
        /// </summary>
        public static Bitmap ToBitmap(Drawable drawable)
        {
            // Unwrap the drawable
            if (drawable is BitmapDrawable)
            {
                return ((BitmapDrawable)drawable).Bitmap;
            }
            // Handle other drawable
            else
            {
                Bitmap bitmap = Bitmap.CreateBitmap(drawable.IntrinsicWidth, drawable.IntrinsicHeight, Bitmap.Config.Argb8888);
                Canvas canvas = new Canvas(bitmap);
                drawable.SetBounds(0, 0, canvas.Width, canvas.Height);
                drawable.Draw(canvas);

                return bitmap;
            }
        }

        public static Drawable ToDrawable(Bitmap image)
        {
            return new BitmapDrawable(image);
        }

        public static float Radians(int degrees)
        {
            // For example, 180 degrees gives π and 90 gives π/2.
            return (float)degrees * (float)Math.PI / 180.0f;
        }

        public static byte[] GetBytes(Bitmap image)
        {
            MemoryStream imageStream = new MemoryStream();
            // PNG is lossless, so Android ignores the quality value of 100.
            image.Compress(Bitmap.CompressFormat.Png, 100, imageStream);

            return imageStream.ToArray();
        }

        public static byte[] GetBytes(Drawable image)
        {
            MemoryStream imageStream = new MemoryStream();
            // Non-bitmap drawables are first rasterised by ToBitmap at their intrinsic size.
            ImageUtilities.ToBitmap(image).Compress(Bitmap.CompressFormat.Png, 100, imageStream);

            return imageStream.ToArray();
        }

        public static Bitmap ApplyMaskColor(Bitmap image)
        {
            // Black keeps each pixel's alpha and darkens every colour to black, giving a
            // silhouette.
            return ImageUtilities.ApplyMaskColor(image, Color.Black);
        }

        public static Bitmap ApplyMaskColor(Bitmap image, Color color)
        {
            // Make sure an image is available
            if (image == null) return image;

            // Apply the color mask
            var imageDrawable = ToDrawable(image);
            // With Multiply, each pixel's colour and alpha are multiplied by the filter colour's.
            imageDrawable.SetColorFilter(color, PorterDuff.Mode.Multiply);
            
            // Create and return the masked bitmap
            Bitmap masked = Bitmap.CreateBitmap(image.Width, image.Height, Bitmap.Config.Argb8888);
            // The filtered drawable is drawn into a separate bitmap, so the returned image is a
            // new bitmap.
            imageDrawable.SetBounds(0, 0, image.Width, image.Height);
            imageDrawable.Draw(new Canvas(masked));
            return masked;
        }

        public static Drawable ApplyMaskColor(Drawable image)
        {
            return ImageUtilities.ApplyMaskColor(image, Color.Black);
        }

        /// <summary>
        /// Applies the filter to the given drawable itself and returns that same instance.
        /// </summary>
        public static Drawable ApplyMaskColor(Drawable image, Color color)
        {
            // Make sure an image is available
            if (image == null) return image;

            // Apply the color mask
            image.SetColorFilter(color, PorterDuff.Mode.Multiply);

            // Return the masked bitmap
            return image;
        }
    }
}
