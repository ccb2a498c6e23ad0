using System;
using CALRIBEX.LANVARO.Model;
using SkiaSharp;
using Xunit;

namespace CALRIBEX.LANVARO.UI.Tests
{
    public class MediaTests
    {
        /// <summary>A width x height image in the given format, left half red, right half blue.</summary>
        internal static byte[] MakeImage(int width, int height, SKEncodedImageFormat format = SKEncodedImageFormat.Png)
        {
            using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
            using (var paint = new SKPaint() { Color = SKColors.Blue })
            {
                surface.Canvas.Clear(SKColors.Red);
                surface.Canvas.DrawRect(width / 2, 0, width - width / 2, height, paint);
                using (var image = surface.Snapshot())
                using (var data = image.Encode(format, 95))
                {
                    return data.ToArray();
                }
            }
        }

        internal static SKBitmap Decode(byte[] data) => SKBitmap.Decode(data);

        [Fact]
        public void ScaleModes()
        {
            var png = MakeImage(100, 50);

            using (var fit = Decode(EntityImage.Scale(png, 40, 40, ScaleMode.Fit)))
            using (var crop = Decode(EntityImage.Scale(png, 40, 40, ScaleMode.Crop)))
            using (var stretch = Decode(EntityImage.Scale(png, 40, 40, ScaleMode.Stretch)))
            {
                Assert.Equal((40, 20), (fit.Width, fit.Height));
                Assert.Equal((40, 40), (crop.Width, crop.Height));
                Assert.Equal((40, 40), (stretch.Width, stretch.Height));
                // crop cut the outer quarters away evenly: red and blue each fill half
                Assert.Equal(SKColors.Red, crop.GetPixel(5, 20));
                Assert.Equal(SKColors.Blue, crop.GetPixel(35, 20));
            }

            Assert.Equal(SKEncodedImageFormat.Jpeg, SKCodec.Create(new SKMemoryStream(EntityImage.Scale(MakeImage(10, 10, SKEncodedImageFormat.Jpeg), 5, 5, ScaleMode.Fit))).EncodedFormat);
            Assert.Null(EntityImage.Scale(new byte[] { 1, 2, 3 }, 5, 5, ScaleMode.Fit));
        }
    }
}
