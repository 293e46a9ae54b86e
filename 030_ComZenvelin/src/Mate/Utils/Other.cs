/*
 * Captures screen pixels with GDI+ and crops regions out of a capture into WPF bitmaps.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Component;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Mate.Dictionaries;
using Com.Zenvelin.Mate.UIControls;
using Com.Zenvelin.Plugin;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Filter;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Com.Zenvelin.Mate.Utils
{
    public static class Other
    {
        public static Bitmap GetScreenSnapshot(System.Drawing.Rectangle? prc = null)
        {
            // With no rectangle, the capture spans the virtual screen covering all monitors, whose
            // origin can be negative.
            if (!prc.HasValue)
            {
                prc = System.Windows.Forms.SystemInformation.VirtualScreen;
            }
            System.Drawing.Rectangle objrc = (System.Drawing.Rectangle)prc;
            var osize = new System.Drawing.Size(objrc.Width, objrc.Height);
            var b = new Bitmap(objrc.Width, objrc.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(b))
            {
                // Copies from the screen position to the bitmap's own origin, so bitmap pixel
                // (0,0) maps to screen (objrc.X, objrc.Y).
                g.CopyFromScreen(objrc.X, objrc.Y, 0, 0,
                new System.Drawing.Size(objrc.Width, objrc.Height), CopyPixelOperation.SourceCopy);
            }
            return b;
        }

        public static BitmapSource CopyFromScreenSnapshot(Bitmap screenSnapshot, Rect region)
        {
            // The region is used unchanged as the source rectangle, so its coordinates are in the
            // snapshot bitmap's pixel space.
            var rect = HelperMethods.ToRectangle(region);
            var destRect = new System.Drawing.Rectangle(0, 0, rect.Width, rect.Height);
            rect.Size = destRect.Size;
            if (screenSnapshot != null)
            {
                var bitmap = new Bitmap(rect.Width, rect.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (var g = Graphics.FromImage(bitmap))
                {
                    // Source and destination sizes match, so pixels are copied 1:1 with no
                    // scaling.
                    g.DrawImage(screenSnapshot, destRect, rect, GraphicsUnit.Pixel);
                }
                return HelperMethods.ToBitmapSource(bitmap);
            }
            // A null snapshot yields null rather than an empty image.
            return null;
        }
    }
}
