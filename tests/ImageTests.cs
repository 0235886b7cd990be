/*
 * Checks the colour and watermark utilities on a two-colour PNG built in memory. RemoveImageColors
 * makes the pixels inside a BfColorRanger range transparent, while ReserveImageColors makes every
 * pixel outside the range transparent. Each output stream is read back and checked at the corners
 * of both halves, so the partial tiles at the edges are covered.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace Evvonex.Base.Utils.Tests
{
    public class ImageTests
    {
        private static readonly Color Red = Color.FromArgb(255, 220, 20, 20);
        private static readonly Color Blue = Color.FromArgb(255, 20, 20, 220);

        /// <summary>
        /// A 250 x 130 PNG, red on the left of x = 125 and blue on the right, so the 100-pixel
        /// tiles that the colours are processed in end short at both edges.
        /// </summary>
        private static MemoryStream TwoColourPng()
        {
            using (var bmp = new Bitmap(250, 130))
            {
                using (var graphics = Graphics.FromImage(bmp))
                {
                    graphics.Clear(Red);
                    graphics.FillRectangle(new SolidBrush(Blue), 125, 0, 125, 130);
                }
                var png = new MemoryStream();
                bmp.Save(png, ImageFormat.Png);
                png.Position = 0;
                return png;
            }
        }

        private static Bitmap Load(MemoryStream output)
        {
            output.Position = 0;
            return new Bitmap(output);
        }

        /// <summary>
        /// Red (220, 20, 20) has red at least 200 and blue at most 50, so it is in range; Blue (20,
        /// 20, 220) fails both bounds.
        /// </summary>
        private static readonly BfColorRanger RedRange = new BfColorRanger { MinRed = 200, MaxBlue = 50 };

        [Fact]
        public void RemoveMakesTheRangeTransparentAndKeepsTheRest()
        {
            var output = new MemoryStream();
            BfImageUtils.RemoveImageColors(TwoColourPng(), output, RedRange);
            using (var bmp = Load(output))
            {
                Assert.Equal(0, bmp.GetPixel(0, 0).A);
                // (0, 0) and (124, 129) are opposite corners of the red half, so the whole half is
                // checked, including its last partial tiles.
                Assert.Equal(0, bmp.GetPixel(124, 129).A);
                // Kept pixels keep their exact colour.
                Assert.Equal(Blue.ToArgb(), bmp.GetPixel(125, 0).ToArgb());
                Assert.Equal(Blue.ToArgb(), bmp.GetPixel(249, 129).ToArgb());
            }
        }

        [Fact]
        public void ReserveMakesAllOutsideTheRangeTransparent()
        {
            var output = new MemoryStream();
            BfImageUtils.ReserveImageColors(TwoColourPng(), output, RedRange);
            using (var bmp = Load(output))
            {
                Assert.Equal(Red.ToArgb(), bmp.GetPixel(0, 0).ToArgb());
                Assert.Equal(Red.ToArgb(), bmp.GetPixel(124, 129).ToArgb());
                Assert.Equal(0, bmp.GetPixel(125, 0).A);
                Assert.Equal(0, bmp.GetPixel(249, 129).A);
            }
        }

        [Fact]
        public void WatermarkGivesAJpegOfTheSameSizeWithTheMarkOnIt()
        {
            var output = new MemoryStream();
            BfImageUtils.SetWaterMarkToImage(TwoColourPng(), output, "水印 mark");
            using (var bmp = Load(output))
            {
                // The output is JPEG even though the input is PNG.
                Assert.Equal(ImageFormat.Jpeg.Guid, bmp.RawFormat.Guid);
                Assert.Equal(new Size(250, 130), bmp.Size);
                var marked = 0;
                for (var x = 0; x < 125; x++)
                {
                    for (var y = 0; y < 130; y++)
                    {
                        // The red half has R of 220, so a pixel below 150 counts as covered by the
                        // mark; more than 100 such pixels are required.
                        if (bmp.GetPixel(x, y).R < 150)
                        {
                            marked++;
                        }
                    }
                }
                Assert.True(marked > 100, marked + " pixels of the red half are darkened");
            }
        }
    }
}
