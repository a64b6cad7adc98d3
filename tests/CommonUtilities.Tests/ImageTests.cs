/*
 * Tests thumbnail generation and lookup in UploadImageHelper, and the option JSON built by
 * BarCodeHelper, using real files on disk. Each test instance gets its own temporary folder: the
 * constructor creates it and Dispose deletes it with everything inside. CreateImage writes a
 * solid-colour bitmap into that folder. The helper then writes ".small" and ".medium" files beside
 * the source, and the assertions read those back. Expected sizes show proportional scaling and
 * show that a thumbnail is skipped when the source is too small.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using CommonUtilities;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CommonUtilities.Tests
{
    public class ImageTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format gives a folder name unique to this instance, so tests running at
        /// the same time never touch each other's files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "img-" + Guid.NewGuid().ToString("N"));

        public ImageTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // The delete is recursive, so it also removes the thumbnails the helper wrote next to
            // the source images.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// With the default name "a.png", the thumbnails the tests look for are "a.small.png" and
        /// "a.medium.png". The format argument lets a test save a GIF under a ".gif" name.
        /// </summary>
        private string CreateImage(int width, int height, ImageFormat format, string name = "a.png")
        {
            var path = Path.Combine(_folder, name);
            using (var bitmap = new Bitmap(width, height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    // Filling the canvas only makes the file a real, decodable image; no assertion
                    // looks at the colour.
                    graphics.Clear(Color.Red);
                }
                bitmap.Save(path, format);
            }
            return path;
        }

        private static Size SizeOf(string path)
        {
            using (var image = Image.FromFile(path))
            {
                // This checks that each thumbnail is actually encoded as PNG, not just named
                // ".png". The using block releases the file lock that Image.FromFile holds, so
                // Dispose can delete the folder afterwards.
                Assert.Equal(ImageFormat.Png, image.RawFormat);
                return image.Size;
            }
        }

        [Fact]
        public void AttachingImageOnDemand_WritesSmallAndMediumThumbnails()
        {
            var path = CreateImage(800, 600, ImageFormat.Png);

            UploadImageHelper.AttachingImageOnDemand(path);

            // From an 800x600 source, the small thumbnail is 150 wide and 600*150/800 = 112.5
            // high, truncated to 112. The medium one keeps the 4:3 ratio at 400x300.
            Assert.Equal(new Size(150, 112), SizeOf(Path.Combine(_folder, "a.small.png")));
            Assert.Equal(new Size(400, 300), SizeOf(Path.Combine(_folder, "a.medium.png")));
            // DetectAttachingImage returns bare file names, not full paths, with small listed
            // before medium.
            Assert.Equal(new[] { "a.small.png", "a.medium.png" }, UploadImageHelper.DetectAttachingImage(path));
            // When the medium thumbnail exists, Medium mode returns its full path inside the
            // source folder.
            Assert.Equal(Path.Combine(_folder, "a.medium.png"), UploadImageHelper.GetSuitableImagePath(path, AttachingImageSizeMode.Medium));
        }

        /// <summary>
        /// With 300x100, no small thumbnail is written, because the height is below the small size
        /// even though the width is above it. With 200x800, the image is fitted by height: 150 high
        /// and 200*150/800 = 37.5 wide, truncated to 37. Neither source is large enough on both
        /// sides for a medium thumbnail.
        /// </summary>
        [Theory]
        [InlineData(300, 100, 0, 0)]
        [InlineData(200, 800, 37, 150)]
        public void AttachingImageOnDemand_NeedsBothSidesAboveSizeAndFitsTallImages(int width, int height, int smallWidth, int smallHeight)
        {
            var path = CreateImage(width, height, ImageFormat.Png);

            UploadImageHelper.AttachingImageOnDemand(path);

            var small = Path.Combine(_folder, "a.small.png");
            // A zero expected width encodes "no thumbnail", so whether the file exists must match
            // whether a size is expected.
            Assert.Equal(smallWidth > 0, File.Exists(small));
            if (smallWidth > 0)
            {
                Assert.Equal(new Size(smallWidth, smallHeight), SizeOf(small));
            }
            Assert.False(File.Exists(Path.Combine(_folder, "a.medium.png")));
        }

        [Fact]
        public void AttachingImageOnDemand_SkipsGifAndNonImageFiles()
        {
            var gif = CreateImage(800, 600, ImageFormat.Gif, "a.gif");
            var text = Path.Combine(_folder, "b.png");
            File.WriteAllText(text, "not an image");

            UploadImageHelper.AttachingImageOnDemand(gif);
            UploadImageHelper.AttachingImageOnDemand(text);

            // Only the two inputs remain, so neither the GIF nor the text file named ".png"
            // produced thumbnails. Sorting removes any dependence on the order GetFiles returns.
            Assert.Equal(new[] { "a.gif", "b.png" }, Directory.GetFiles(_folder).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void DetectAndSuitablePath_FallBackWhenThumbnailsAreMissing()
        {
            // Neither source file is created and the thumbnails are empty files, so these lookups
            // can only depend on which file names exist.
            var path = Path.Combine(_folder, "a.png");
            var other = Path.Combine(_folder, "b.jpg");
            File.WriteAllText(Path.Combine(_folder, "a.small.png"), "");
            File.WriteAllText(Path.Combine(_folder, "b.medium.jpg"), "");

            // An empty path and a null collection both give an empty result instead of throwing.
            Assert.Empty(UploadImageHelper.DetectAttachingImage(""));
            Assert.Empty(UploadImageHelper.DetectAttachingImage((IEnumerable<string>)null));
            // Null entries are skipped, and each remaining path reports whichever thumbnail exists
            // for it.
            Assert.Equal(new[] { "a.small.png", "b.medium.jpg" }, UploadImageHelper.DetectAttachingImage(new[] { path, null, other }));
            Assert.Equal(Path.Combine(_folder, "a.small.png"), UploadImageHelper.GetSuitableImagePath(path, AttachingImageSizeMode.Small));
            // If the medium thumbnail is missing, the original path is returned; the lookup does
            // not fall back to the small file that does exist.
            Assert.Equal(path, UploadImageHelper.GetSuitableImagePath(path, AttachingImageSizeMode.Medium));
            // The fallback works the same way for Small: b.jpg has only a medium thumbnail, so the
            // original path comes back.
            Assert.Equal(other, UploadImageHelper.GetSuitableImagePath(other, AttachingImageSizeMode.Small));
            Assert.Equal(other, UploadImageHelper.GetSuitableImagePath(other, AttachingImageSizeMode.Orginal));
        }

        [Fact]
        public void BarCodeGetOption_BuildsQrCodeOptions()
        {
            // The expected text fixes both the keys and their order. The two colours come from the
            // last two arguments in reverse order: "#FFFFFF" becomes BackColor and "#000000"
            // becomes ForeColor. The "Mod10" argument does not appear for QRCode.
            var json = BarCodeHelper.GetOption("true", "2", "5", "false", "Mod10", "QRCode", "#FFFFFF", "#000000");

            Assert.Equal("{\"ForeColor\":\"#000000\",\"BackColor\":\"#FFFFFF\",\"ShowMessage\":\"true\",\"EncodingCodePage\":\"65001\","
                + "\"Connection\":\"true\",\"ConnectionNo\":\"2\",\"Version\":\"5\",\"CheckDigit\":\"false\"}", json);
        }

        [Fact]
        public void BarCodeGetOption_AddsOnlyTheCodeTypesOwnKeys()
        {
            // An empty back colour and a null fore colour both leave out their colour keys.
            // ShowMessage and EncodingCodePage are emitted even though the dictionary does not
            // supply them.
            var nw7 = JObject.Parse(BarCodeHelper.GetOption(new Dictionary<string, string> { ["CodeType"] = "NW7", ["CheckDigit"] = "true", ["CheckDigitAlgorithm"] = "Mod16" }, "", null));
            var code39 = JObject.Parse(BarCodeHelper.GetOption(new Dictionary<string, string> { ["CodeType"] = "Code39", ["CheckDigit"] = "true" }, null, "#111111"));

            // For NW7, CheckDigitAlgorithm is written before CheckDigit, and its value is copied
            // from the dictionary.
            Assert.Equal(new[] { "ShowMessage", "EncodingCodePage", "CheckDigitAlgorithm", "CheckDigit" }, ToNames(nw7));
            Assert.Equal("Mod16", (string)nw7["CheckDigitAlgorithm"]);
            Assert.Equal(new[] { "ForeColor", "ShowMessage", "EncodingCodePage", "CheckDigit" }, ToNames(code39));
            // A QRCode type read through the dictionary overload requires QR-specific keys such as
            // Connection, so leaving them out throws.
            Assert.Throws<KeyNotFoundException>(() => BarCodeHelper.GetOption(new Dictionary<string, string> { ["CodeType"] = "QRCode", ["CheckDigit"] = "true" }, null, null));
        }

        private static IEnumerable<string> ToNames(JObject json)
        {
            // Property names come back in document order, so the assertions that use this also
            // check key order.
            return json.Properties().Select(p => p.Name);
        }
    }
}
