/*
 * Borderless, topmost splash window shown at screen center and sized to an embedded PNG. When it
 * becomes visible, it renders the image, a "Version:" label and the version text into a
 * premultiplied-alpha bitmap. It hands that bitmap to the Win32 layered-window API, so transparent
 * parts of the image let the desktop show through. If that path throws, the ordinary OnPaint draws
 * the image and version text instead. The form owns the image and releases it in Dispose.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Typhoon.Windows
{
    class SplashForm : Form
    {
        /// <summary>
        /// Win32 blend constants: source-over blending, a source that carries per-pixel alpha, and
        /// the alpha flag for UpdateLayeredWindow.
        /// </summary>
        private const byte AC_SRC_OVER = 0x00;
        private const byte AC_SRC_ALPHA = 0x01;
        private const int ULW_ALPHA = 0x00000002;

        /// <summary>
        /// Loaded once in the constructor; its size sets the form's client size.
        /// </summary>
        private readonly Bitmap? bg;
        private readonly string versionText;

        public SplashForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;

            DoubleBuffered = true;

            // Load embedded splash image
            var assembly = Assembly.GetExecutingAssembly();
            // The resource name resolves to "Typhoon.Windows.splash.png".
            using (var stream = assembly.GetManifestResourceStream($"{nameof(Typhoon)}.{nameof(Windows)}.splash.png"))
            {
                this.bg = new Bitmap(stream!);
            }

            // SplashForm size == image size
            this.ClientSize = new Size(this.bg!.Width, this.bg.Height);

            this.versionText = typeof(MyApplication).Assembly.GetName().Version!.ToString();
            this.versionText += "-demo";
        }

        /// <summary>
        /// Adds WS_EX_LAYERED when the native window is created; UpdateLayeredWindow only accepts
        /// windows that have that style.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                const int WS_EX_LAYERED = 0x00080000;
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= WS_EX_LAYERED;
                return cp;
            }
        }

        /// <summary>
        /// The layered update runs after the base call, once the handle exists and the form is
        /// being shown; hiding the form skips it.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(value);

            // Set up layered window for proper alpha blending
            if (value && bg != null)
            {
                this.SetLayeredWindow();
            }
        }

        /// <summary>
        /// Fallback drawing. A window whose content was set with UpdateLayeredWindow is composed
        /// from that bitmap, so this output matters only when the layered update did not happen.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.bg != null)
            {
                // Fallback painting if layered window fails
                Graphics g = e.Graphics;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

                g.DrawImage(bg, 0, 0, this.ClientSize.Width, this.ClientSize.Height);

                // Use TextRenderer for better text quality
                using (var versionFont = new System.Drawing.Font("Segoe UI", 10, FontStyle.Regular))
                {
                    // Placement: x = 6 + 2 = 8 and y = height − 12 − text height − 2. For example,
                    // a 400-pixel-high image with 19-pixel text puts the text top at y = 367.
                    // Unlike the layered path, no "Version:" header is drawn.
                    int leftMargin = 2;
                    int bottomMargin = 6;
                    var size = TextRenderer.MeasureText(versionText, versionFont);
                    var loc = new Point(bottomMargin + leftMargin, this.ClientSize.Height - bottomMargin * 2 - size.Height - leftMargin);
                    TextRenderer.DrawText(g, versionText, versionFont, loc, Color.FromArgb(59, 132, 248));
                }
            }
        }

        /// <summary>
        /// The image is released only on explicit disposal, not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.bg?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the composed frame: the image at its own size, the version text in blue 14 pixels
        /// from the left, and a white "Version:" header stacked directly above it.
        /// </summary>
        private void SetLayeredWindow()
        {
            try
            {
                // Create a bitmap with alpha channel
                using (var layeredBitmap = new Bitmap(this.bg!.Width, this.bg!.Height, PixelFormat.Format32bppPArgb))
                {
                    using (var graphics = Graphics.FromImage(layeredBitmap))
                    {
                        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

                        // Draw the background image
                        graphics.DrawImage(this.bg, 0, 0, bg.Width, this.bg.Height);

                        // Draw text using System.Drawing for better layered window compatibility
                        using (var versionFont = new System.Drawing.Font("Segoe UI", 10, FontStyle.Regular))
                        {
                            string header = "Version:";
                            int leftMargin = 14;
                            int bottomMargin = 6;
                            var vSize = TextRenderer.MeasureText(versionText, versionFont);
                            var hSize = TextRenderer.MeasureText(header, versionFont);
                            // For example, with a 400-pixel-high image and 19-pixel text, the
                            // version goes at y = 400 − 12 − 19 = 369 and the header at 369 −
                            // hSize.Height.
                            var vloc = new PointF(leftMargin, this.bg.Height - bottomMargin * 2 - vSize.Height);

                            using (var brush = new SolidBrush(Color.FromArgb(59, 132, 248)))
                            {
                                graphics.DrawString(versionText, versionFont, brush, vloc);
                            }

                            using (var brush = new SolidBrush(Color.FromArgb(255, 255, 255)))
                            {
                                var hloc = new PointF(leftMargin, vloc.Y - hSize.Height);
                                graphics.DrawString(header, versionFont, brush, hloc);
                            }
                        }

                        this.UpdateLayeredWindow(layeredBitmap);
                    }
                }
            }
            catch (Exception ex)
            {
                // If layered window fails, continue with normal painting
                System.Diagnostics.Debug.WriteLine($"Failed to set layered window: {ex.Message}");
            }
        }

        /// <summary>
        /// Pushes the bitmap to the window through a memory DC at the form's current screen
        /// position. The finally block releases the screen DC, restores and deletes the bitmap if
        /// one was created, and deletes the memory DC.
        /// </summary>
        private void UpdateLayeredWindow(Bitmap bitmap)
        {
            IntPtr screenDc = GetDC(IntPtr.Zero);
            IntPtr memDc = CreateCompatibleDC(screenDc);
            IntPtr hBitmap = IntPtr.Zero;
            IntPtr oldBitmap = IntPtr.Zero;

            try
            {
                // A fully transparent background color keeps the bitmap's alpha in the GDI bitmap
                // handle.
                hBitmap = bitmap.GetHbitmap(Color.FromArgb(0));
                oldBitmap = SelectObject(memDc, hBitmap);

                Size size = new Size(bitmap.Width, bitmap.Height);
                Point pointSource = new Point(0, 0);
                Point topPos = new Point(this.Left, this.Top);

                BLENDFUNCTION blend = new BLENDFUNCTION();
                blend.BlendOp = AC_SRC_OVER;
                blend.BlendFlags = 0;
                // 255 adds no overall fade, so each pixel's own alpha alone decides its
                // visibility.
                blend.SourceConstantAlpha = 255;
                blend.AlphaFormat = AC_SRC_ALPHA;

                // crKey is ignored because ULW_ALPHA is used instead of a color key.
                UpdateLayeredWindow(this.Handle, screenDc, ref topPos, ref size, memDc, ref pointSource, 0, ref blend, ULW_ALPHA);
            }
            finally
            {
                ReleaseDC(IntPtr.Zero, screenDc);
                // The original bitmap is selected back before hBitmap is deleted, since a GDI
                // object should not be deleted while still selected into a DC.
                if (hBitmap != IntPtr.Zero)
                {
                    SelectObject(memDc, oldBitmap);
                    DeleteObject(hBitmap);
                }
                DeleteDC(memDc);
            }
        }

        // Win32 API declarations
        [DllImport("user32.dll")]
        private static extern bool UpdateLayeredWindow(
            IntPtr hwnd,
            IntPtr hdcDst,
            ref Point pptDst,
            ref Size psize,
            IntPtr hdcSrc,
            ref Point pprSrc,
            int crKey,
            ref BLENDFUNCTION pblend,
            int dwFlags);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateCompatibleDC(IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        private static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Byte-for-byte mirror of the Win32 BLENDFUNCTION layout, passed by reference to
        /// UpdateLayeredWindow.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BLENDFUNCTION
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;
        }
    }
}
