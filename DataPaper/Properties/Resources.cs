/*
 * Supplies each page-button image as a 20x20 light-gray bitmap that Blank builds anew on every
 * property read, so two reads never share an object and each returned bitmap belongs to the
 * caller.
 */
using System.Drawing;

namespace DataPaper.Properties
{
    /// <summary>
    /// 翻页按钮图片。原图缺失，这里是空白占位图(每次读取都返回新的Bitmap)
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap moyebky => Blank();
        internal static Bitmap moyeky => Blank();
        internal static Bitmap shangyiyebky => Blank();
        internal static Bitmap shangyiyeky => Blank();
        internal static Bitmap shouyebukeyong => Blank();
        internal static Bitmap shouyekeyong => Blank();
        internal static Bitmap xiayiyebky => Blank();
        internal static Bitmap xiayiyeky => Blank();

        /// <summary>
        /// 空白占位图
        /// </summary>
        private static Bitmap Blank()
        {
            Bitmap bmp = new Bitmap(20, 20);
            // Only the Graphics is disposed; the bitmap is returned still usable.
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.LightGray);
            }
            return bmp;
        }
    }
}
