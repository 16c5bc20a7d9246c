using System;
using System.Drawing;

namespace TelroLor
{
    /// <summary>
    /// Image helpers for attachments.
    /// </summary>
    public static class PVDBAttachments
    {
        /// <summary>
        /// A copy of the image that fits into width x height and keeps its aspect ratio.
        /// </summary>
        public static Image ImageThumbnail(Image img, int width, int height)
        {
            double pomer = Math.Min((double)width / img.Width, (double)height / img.Height);
            int w = Math.Max(1, (int)Math.Round(img.Width * pomer));
            int h = Math.Max(1, (int)Math.Round(img.Height * pomer));
            Bitmap bmp = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.DrawImage(img, 0, 0, w, h);
            }
            return bmp;
        }
    }
}
