/*
 * Manages smaller copies of uploaded images. It writes ".small" and ".medium" copies beside the
 * original, named by inserting the marker before the extension. Later calls use the same naming
 * rule to find a copy or pick one. Generation skips GIFs and any image that is not larger than the
 * size on both sides. Readers fall back to the original path when a copy is absent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace CommonUtilities
{
    public static class UploadImageHelper
    {
        public static int SmallImageSize => 150;
        public static int MediumImageSize => 400;

        public static void AttachingImageOnDemand(string originPath)
        {
            try
            {
                // Image.FromFile throws OutOfMemoryException for files GDI+ cannot decode; the
                // catch below swallows only that, and other exceptions propagate.
                using (var orginImage = Image.FromFile(originPath))
                {
                    // Disable attaching image if image format is gif
                    // Because of drawImage also creates frame animation extensions
                    if (orginImage.RawFormat.Equals(ImageFormat.Gif))
                    {
                        return;
                    }

                    // Both sides must exceed the size; e.g. 1000x120 gets no small copy, and
                    // 500x300 gets a small copy but no medium.
                    if (orginImage.Width > SmallImageSize && orginImage.Height > SmallImageSize)
                    {
                        CreateCompessedImage(orginImage, GetAttachingImagePath(originPath, ".small"), SmallImageSize, SmallImageSize);
                    }

                    if (orginImage.Width > MediumImageSize && orginImage.Height > MediumImageSize)
                    {
                        CreateCompessedImage(orginImage, GetAttachingImagePath(originPath, ".medium"), MediumImageSize, MediumImageSize);
                    }
                }
            }
            catch (OutOfMemoryException)
            {
            }
        }

        /// <summary>
        /// Note the parameter order, height before width; callers here pass equal values.
        /// </summary>
        public static void CreateCompessedImage(Image sourceImage, string newImagePath, int maxHeight, int maxWidth)
        {
            try
            {
                int width = sourceImage.Width;
                int height = sourceImage.Height;

                // Scales to fit while keeping the aspect ratio, with integer division, width first
                // and then height. E.g. 800x600 at 150 becomes 150x112, and 300x900 becomes
                // 150x450 and then 50x150.
                if (width >= maxWidth)
                {
                    height = height * maxWidth / width;
                    width = maxWidth;
                }

                if (height >= maxHeight)
                {
                    width = width * maxHeight / height;
                    height = maxHeight;
                }

                using (Bitmap bm = new Bitmap(width, height))
                {
                    using (var bmGraph = Graphics.FromImage(bm))
                    {
                        // Transparent fill, then DrawImage scales the whole source into the target
                        // rectangle.
                        bmGraph.Clear(Color.Transparent);

                        bmGraph.CompositingQuality = CompositingQuality.HighQuality;
                        bmGraph.SmoothingMode = SmoothingMode.HighQuality;
                        bmGraph.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        bmGraph.DrawImage(sourceImage, new Rectangle(0, 0, width, height), 0, 0, sourceImage.Width, sourceImage.Height, GraphicsUnit.Pixel);
                        // The copy is always encoded as PNG, even when the path keeps a different
                        // extension from the original.
                        bm.Save(newImagePath, ImageFormat.Png);
                    }
                }
            }
            catch(Exception ex)
            {
                // Logs through TraceHelper, then rethrows with the original stack.
                TraceHelper.TraceException(ex, null, "CreateCompessedImage");
                throw;
            }
        }

        public static List<string> DetectAttachingImage(string originImagePath)
        {
            List<string> attachingList = new List<string>();
            // A null or empty path gives an empty list without touching the file system.
            if (string.IsNullOrEmpty(originImagePath))
            {
                return attachingList;
            }

            var smallPath = GetAttachingImagePath(originImagePath, ".small");
            if (File.Exists(smallPath))
            {
                // Adds file names only, not full paths, with small before medium.
                attachingList.Add(Path.GetFileName(smallPath));
            }

            var mediumPath = GetAttachingImagePath(originImagePath, ".medium");
            if (File.Exists(mediumPath))
            {
                attachingList.Add(Path.GetFileName(mediumPath));
            }

            return attachingList;
        }

        public static List<string> DetectAttachingImage(IEnumerable<string> imageList)
        {
            List<string> attachingList = new List<string>();
            if (imageList == null)
            {
                return attachingList;
            }

            foreach (var img in imageList)
            {
                // Concatenates the results in input order; null or empty entries add nothing.
                attachingList.AddRange(DetectAttachingImage(img));
            }

            return attachingList;
        }

        public static string GetAttachingImagePath(string originalImagePath, string extraText)
        {
            var dir = System.IO.Path.GetDirectoryName(originalImagePath);
            var name = System.IO.Path.GetFileNameWithoutExtension(originalImagePath);
            var extension = System.IO.Path.GetExtension(originalImagePath);
            // E.g. "uploads\a.png" with ".small" gives "uploads\a.small.png".
            var finalName = name + extraText + extension;
            return System.IO.Path.Combine(dir, finalName);
        }

        public static string GetSuitableImagePath(string path, AttachingImageSizeMode mode)
        {
            switch (mode)
            {
                case AttachingImageSizeMode.Small:
                    var smallPath = GetAttachingImagePath(path, ".small");
                    if (!File.Exists(smallPath))
                    {
                        // When the smaller copy is missing, the original path is returned, so
                        // callers always receive an existing candidate.
                        return path;
                    }

                    return smallPath;

                case AttachingImageSizeMode.Medium:
                    var mediumPath = GetAttachingImagePath(path, ".medium");
                    if (!File.Exists(mediumPath))
                    {
                        return path;
                    }

                    return mediumPath;

                // Orginal, and any value not listed, returns the path unchanged.
                case AttachingImageSizeMode.Orginal:
                default:
                    return path;
            }
        }
    }
}
