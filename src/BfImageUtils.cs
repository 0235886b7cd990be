/*
 * Edits images either pixel by pixel or by drawing. The color filters make pixels transparent
 * depending on whether their ARGB values fall inside a BfColorRanger. Both filter paths load the
 * input stream into a Bitmap and let BmpProcess split it into 100-by-100 tiles handled by parallel
 * tasks. They wait for every tile and then save as PNG so the transparency survives. The tasks
 * share the one Bitmap, so every GetPixel and SetPixel takes a lock on it. The watermark method
 * instead tiles rotated text over the image and writes JPEG.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Threading.Tasks;

namespace Evvonex.Base.Utils
{
    /// <summary>
    /// 颜色范围对象
    /// </summary>
    public class BfColorRanger
    {
        /// <summary>最小红色</summary>
        public byte MinRed { get; set; }
        /// <summary>最大红色</summary>
        public byte MaxRed { get; set; } = byte.MaxValue;
        /// <summary>最小蓝色</summary>
        public byte MinBlue { get; set; }
        /// <summary>最大蓝色</summary>
        public byte MaxBlue { get; set; } = byte.MaxValue;
        /// <summary>最小绿色</summary>
        public byte MinGreen { get; set; }
        /// <summary>最大绿色</summary>
        public byte MaxGreen { get; set; } = byte.MaxValue;
        /// <summary>最小透明色</summary>
        public byte MinAlpha { get; set; }
        /// <summary>最大透明色</summary>
        public byte MaxAlpha { get; set; } = byte.MaxValue;
    }
    /// <summary>
    /// 图片nTool
    /// </summary>
    public static class BfImageUtils
    {
        /// <summary>
        /// Tile edge in pixels; each tile becomes one task.
        /// </summary>
        private const int PixelUnit = 100;

        private static void BmpPartProcess(BmpTaskParamter param, Action<int, int> action)
        {
            // Ranges are half-open, SX..EX-1 and SY..EY-1, so adjacent tiles never overlap.
            for (int i = param.SX; i < param.EX; i++)
            {
                for (int j = param.SY; j < param.EY; j++)
                {
                    action?.Invoke(i, j);
                }
            }
        }

        private static void BmpProcess(Bitmap bmp, Action<int, int> action)
        {
            List<Task> tasks = new List<Task>();
            // A 250x120 bitmap gives tiles starting at x 0, 100, 200 and y 0, 100, six tasks;
            // BmpTaskParamter clips the last ones to 200..250 and 100..120.
            for (int i = 0; i < bmp.Width; i += PixelUnit)
            {
                for (int j = 0; j < bmp.Height; j += PixelUnit)
                {
                    var param = new BmpTaskParamter(bmp, i, j);
                    // The tile is passed as task state; the pixel action runs on thread-pool
                    // threads.
                    var task = Task.Factory.StartNew((state) => BmpPartProcess((BmpTaskParamter)state, action), param);
                    tasks.Add(task);
                }
            }
            // Blocks until every tile finishes; an exception in any action surfaces here as
            // AggregateException.
            Task.WaitAll(tasks.ToArray());
        }


        private static void RemoveColors(Bitmap bmp, BfColorRanger ranger)
        {
            BmpProcess(bmp, (x, y) =>
            {
                Color c;
                // GDI+ bitmaps do not support concurrent access, so each read and write is
                // serialized on the bitmap; tiles overlap only between these calls.
                lock (bmp) { c = bmp.GetPixel(x, y); }
                // All four channels must lie in their inclusive min..max ranges; a default ranger
                // matches every pixel and clears the whole image, and a min above its max matches
                // nothing.
                if (ranger.MinAlpha <= c.A && ranger.MaxAlpha >= c.A &&
                    ranger.MinRed <= c.R && ranger.MaxRed >= c.R &&
                    ranger.MinGreen <= c.G && ranger.MaxGreen >= c.G &&
                    ranger.MinBlue <= c.B && ranger.MaxBlue >= c.B)
                {
                    lock (bmp) { bmp.SetPixel(x, y, Color.Transparent); }
                }
            });
        }

        private static void ReserveColors(Bitmap bmp, BfColorRanger ranger)
        {
            BmpProcess(bmp, (x, y) =>
            {
                Color c;
                lock (bmp) { c = bmp.GetPixel(x, y); }
                // Inverse test: pixels outside the range become transparent, so only matching
                // colors remain, and a default ranger keeps every pixel.
                if (!(ranger.MinAlpha <= c.A && ranger.MaxAlpha >= c.A &&
                    ranger.MinRed <= c.R && ranger.MaxRed >= c.R &&
                    ranger.MinGreen <= c.G && ranger.MaxGreen >= c.G &&
                    ranger.MinBlue <= c.B && ranger.MaxBlue >= c.B))
                {
                    lock (bmp) { bmp.SetPixel(x, y, Color.Transparent); }
                }
            });
        }

        /// <summary>
        /// 添加图片水印
        /// </summary>
        /// <param name="insm"></param>
        /// <param name="outsm"></param>
        /// <param name="mark"></param>
        public static void SetWaterMarkToImage(System.IO.Stream insm, System.IO.Stream outsm, string mark)
        {
            // Semi-transparent dark gray, alpha 130 of 255.
            SolidBrush brush = new SolidBrush(Color.FromArgb(130, 56, 56, 56));
            using (var img = Image.FromStream(insm))
            {
                using (Bitmap bmp = new Bitmap(img))
                {
                    using (var graphics = Graphics.FromImage(bmp))
                    {
                        graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        graphics.InterpolationMode = InterpolationMode.High;
                        graphics.SmoothingMode = SmoothingMode.HighQuality;
                        // The rotation applies to everything drawn afterwards, turning each line
                        // of text 20 degrees clockwise.
                        graphics.RotateTransform(20.0f);

                        // Font size scales with height, so 720 px high gives 20; images under 36
                        // px high get 1 because a zero size would make Font throw.
                        int sz = img.Height / 36;
                        if (sz <= 0) sz = 1;
                        Font f = new Font("微软雅黑", sz, FontStyle.Bold);
                        SizeF fsize = graphics.MeasureString(mark, f);
                        // Text is drawn from -width to 2*width and from -height to 2*height
                        // because the rotation shifts the grid, and the wider span keeps the
                        // corners covered.
                        float startx = -img.Width;
                        while (startx < img.Width * 2)
                        {
                            float starty = -img.Height;
                            while (starty < img.Height * 2)
                            {
                                graphics.DrawString(mark, f, brush, startx, starty);
                                // Each step is one sixth of the image plus the text size, so
                                // copies do not overlap: height 720 with text 30 high steps 150.
                                starty += img.Height / 6 + fsize.Height;
                            }
                            startx += img.Width / 6 + fsize.Width;
                        }
                        f.Dispose();
                    }
                    // JPEG has no alpha channel; the semi-transparent text is already blended into
                    // the pixels.
                    bmp.Save(outsm, ImageFormat.Jpeg);
                }
            }
            brush.Dispose();
        }

        public static void RemoveImageColors(System.IO.Stream insm, System.IO.Stream outsm, BfColorRanger ranger)
        {
            using (Image img = Image.FromStream(insm))
            {
                using (Bitmap bmp = new Bitmap(img))
                {
                    RemoveColors(bmp, ranger);
                    // PNG keeps the transparency the filter wrote.
                    bmp.Save(outsm, ImageFormat.Png);
                }
            }
        }
        public static void ReserveImageColors(System.IO.Stream insm, System.IO.Stream outsm, BfColorRanger ranger)
        {
            using (Image img = Image.FromStream(insm))
            {
                using (Bitmap bmp = new Bitmap(img))
                {
                    ReserveColors(bmp, ranger);
                    bmp.Save(outsm, ImageFormat.Png);
                }
            }
        }

        #region Gogo Help
        private class BmpTaskParamter
        {
            /// <summary>
            /// End coordinates are exclusive and clipped to the bitmap, so edge tiles can be
            /// smaller.
            /// </summary>
            public BmpTaskParamter(Bitmap bmp, int x, int y)
            {
                Bmp = bmp; SX = x; SY = y;
                EX = SX + PixelUnit;
                EY = SY + PixelUnit;
                EX = EX > bmp.Width ? bmp.Width : EX;
                EY = EY > bmp.Height ? bmp.Height : EY;
            }
            public Bitmap Bmp { get; }
            public int SX { get; }
            public int SY { get; }
            public int EX { get; }
            public int EY { get; }
        }
        #endregion




    }
}
