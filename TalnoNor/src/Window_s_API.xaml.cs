/*
 * Shows a base64 page image behind an InkCanvas on which the user signs, then reports the result
 * to WinForm through WriteAnswer and closes. Confirm renders only the strokes into a PNG and sends
 * fixed "NoPressure" and "NoSignatureContent" values in place of pressure and point data, while
 * Cancel sends "Cancel" for all three values. WriteAnswer is called before Close, and closing the
 * window by any route runs Window_Closed, which calls SigningFormClosed.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TalnoNor
{
    /// <summary>
    /// Window_s_API.xaml 的互動邏輯：在頁面影像上的 InkCanvas 簽名
    /// </summary>
    public partial class Window_s_API : Window
    {
        private WinForm MainForm = null;

        /// <summary>
        /// Builds the signing window over the image; the ink takes WinForm's pen colour and width,
        /// and FullScreen maximises the window, otherwise it is sized to the image.
        /// </summary>
        public Window_s_API(WinForm temp, string ImageBase64)
        {
            InitializeComponent();
            MainForm = temp;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Topmost = true;
            DescriptionLabel.Content = MainForm.Description;

            //Add image background
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(new MemoryStream(Convert.FromBase64String(ImageBase64)));
            // Converts the GDI bitmap into a WPF BitmapSource; Int32Rect.Empty takes the whole
            // bitmap rather than a sub-rectangle.
            BitmapSource totalView = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(bmp.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            // The canvas takes the image's size, so the background brush fills it exactly and
            // SizeToContent can fit the window around it.
            ImageCanvas.Width = totalView.Width;
            ImageCanvas.Height = totalView.Height;
            ImageCanvas.Background = new ImageBrush(totalView);

            //Set ink canvas style
            ImageCanvas.DefaultDrawingAttributes.Color = MainForm.penColorRGB;
            ImageCanvas.DefaultDrawingAttributes.Width = MainForm.PenWidth;
            ImageCanvas.DefaultDrawingAttributes.Height = MainForm.PenWidth;

            if (MainForm.FullScreen)
            {
                this.WindowState = WindowState.Maximized;
            }
            else
            {
                this.SizeToContent = SizeToContent.WidthAndHeight;
            }
        }

        private void ImageCanvas_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            // Confirm is enabled here, after a stroke has been collected, so the bounds read in
            // ConfirmButton_Click come from at least one stroke.
            ConfirmButton.IsEnabled = true;
        }

        /// <summary>
        /// Renders the strokes alone, cropped to their bounds, into a 96-dpi PNG.
        /// </summary>
        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // Gets the box around all strokes; the background image lies outside the stroke
            // collection and is not rendered.
            Rect bounds = ImageCanvas.Strokes.GetBounds();
            // At 96 dpi one unit is one pixel, and the size is rounded up so no partial pixel is
            // cut off; a width of 100.5 gives 101 pixels.
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)Math.Ceiling(bounds.Width), (int)Math.Ceiling(bounds.Height), 96d, 96d, PixelFormats.Default);
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                // Shifts the strokes so the top-left corner of their bounds lands at the bitmap's
                // origin, cropping away the empty canvas.
                dc.PushTransform(new TranslateTransform(-bounds.X, -bounds.Y));
                ImageCanvas.Strokes.Draw(dc);
            }
            rtb.Render(dv);

            BitmapEncoder pngEncoder = new PngBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(rtb));
            using (var fs = new MemoryStream())
            {
                pngEncoder.Save(fs);
                MainForm.WriteAnswer("NoPressure", Convert.ToBase64String(fs.ToArray()), "NoSignatureContent");
            }
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            MainForm.WriteAnswer("Cancel", "Cancel", "Cancel");
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            MainForm.SigningFormClosed();
        }
    }
}
