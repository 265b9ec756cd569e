/*
 * Shows a base64-encoded image across the work area under an ink layer, lets the user draw on it,
 * and hands the drawing back to WinForm as a cropped PNG inside a JSON string. Each collected
 * stroke widens a shared bounding box (Image_Left, Image_Right, Image_Top, Image_Bottom), and
 * SaveImage and ComposeJSONString both read that box, so the crop matches the reported size and
 * position. Dragging with one finger scrolls the image vertically and turns inking off until that
 * finger lifts. Confirm or Cancel fills MainForm's SignatureBase64, JSONString and JSONList,
 * writes Data.txt and Size.txt under MainForm.BelneTorPath, then closes the window, and closing
 * ends the whole process.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Windows.Ink;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;

namespace TalnoNor
{
    /// <summary>
    /// FullPage.xaml 的互動邏輯
    /// </summary>
    public partial class FullPage : Window
    {
        /// <summary>
        /// Holds the BMP re-encode of the source image; the constructor disposes it, and
        /// Window_Closing closes and disposes it again.
        /// </summary>
        private System.IO.MemoryStream ms;
        private bool DragSettingGrid;
        private bool FingerDown;
        /// <summary>
        /// Shared by two gestures in different coordinate spaces: the last touch point in
        /// ScrollFrame while scrolling, and the grab offset inside PenSettingGrid while dragging
        /// the pen panel.
        /// </summary>
        private Point MouseLastPoint;

        private string Base64Image = "";
        private WinForm MainForm = null;
        /// <summary>
        /// Left and Top start high and Right and Bottom start at 0, so the box begins inverted; the
        /// first in-range ink point sets both sides of each axis.
        /// </summary>
        private double Image_Top = 9999, Image_Bottom = 0, Image_Left = 9999, Image_Right = 0;
        /// <summary>
        /// Only this finger scrolls; other touches are ignored until it lifts.
        /// </summary>
        private int FirstFingerId;

        public FullPage(WinForm temp, string ImageBase64)
        {
            InitializeComponent();
            MainForm = temp;
            this.Width = SystemParameters.WorkArea.Width;
            this.Height = SystemParameters.WorkArea.Height;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.ShowInTaskbar = false;
            ConfirmButton.IsEnabled = false;
            this.Topmost = true;
            Base64Image = ImageBase64;

            //Add image background
            byte[] imgBytes = Convert.FromBase64String(Base64Image);
            // Convert.FromBase64String throws FormatException on malformed input, so a bad image
            // string fails the constructor.
            ms = new System.IO.MemoryStream(imgBytes);
            System.Drawing.Bitmap bmp = new Bitmap(ms);
            ms = new MemoryStream();
            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            BitmapImage img1 = new BitmapImage();
            // The visible background comes from this HBITMAP-based source; the canvas and grid
            // below take its width and height, so ink coordinates are image coordinates.
            BitmapSource totalView = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(bmp.GetHbitmap(), IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            img1.BeginInit();
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            img1.CacheOption = BitmapCacheOption.OnLoad;
            img1.StreamSource = ms;
            img1.EndInit();
            ms.Dispose();
            ImageBrush backgroundBrush = new ImageBrush();
            backgroundBrush.ImageSource = totalView;
            ScrollFrame.Width = this.Width;
            ScrollFrame.Height = SystemParameters.WorkArea.Height;
            ScrollFrame.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            ScrollFrame.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            ScrollFrame.CanContentScroll = false;
            ImageCanvas.Width = totalView.Width;
            ImageCanvas.Height = totalView.Height;
            // Transparent so the image brush on ImageGrid shows through the ink layer.
            ImageCanvas.Background = Brushes.Transparent;
            ImageGrid.Width = totalView.Width;
            ImageGrid.Height = totalView.Height;
            ImageGrid.Background = backgroundBrush;

            //Set ink canvas style
            ImageCanvas.DefaultDrawingAttributes.Width = 1;
            ImageCanvas.DefaultDrawingAttributes.Height = 1;
            WidthRadioThin.IsChecked = true;
            ColorRadioBlack.IsChecked = true;
            PenSettingGrid.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));

            //Touch scroll feature
            ScrollFrame.TouchDown += ScrollFrame_TouchDown;
            ScrollFrame.TouchMove += ScrollFrame_TouchMove;
            ScrollFrame.TouchUp += ScrollFrame_TouchUp;
            // TouchLeave shares the TouchUp handler, so a finger sliding off the frame also ends
            // the scroll and restores inking.
            ScrollFrame.TouchLeave += ScrollFrame_TouchUp;
        }

        private async void ScrollFrame_TouchUp(object sender, TouchEventArgs e)
        {
            if (e.TouchDevice.Id == FirstFingerId)
            {
                FingerDown = false;
                // Slides a page pulled down past the top back up in steps of at most 10, landing
                // on exactly 0; for example a top margin of 25 goes 15, 5, 0.
                while (ImageGrid.Margin.Top > 0)
                {
                    Thickness t = ImageGrid.Margin;
                    t.Top -= t.Top - 10 < 0 ? t.Top : 10;
                    ImageGrid.Margin = t;
                    await Task.Delay(1);
                }
                // Pushes a page scrolled past its bottom back down in steps of 10. With frame
                // height 800 and image height 1000 the limit is -200, so -235 goes -225 … -205,
                // -195. When the image is shorter than the frame, the limit is positive and this
                // moves the image down to the frame's bottom.
                while (ImageGrid.Margin.Top < ScrollFrame.Height - ImageGrid.Height)
                {
                    Thickness t = ImageGrid.Margin;
                    t.Top += 10;
                    ImageGrid.Margin = t;
                    await Task.Delay(1);
                }
                // Inking stays off from TouchDown until this point, so the scrolling finger leaves
                // no stroke.
                ImageCanvas.EditingMode = InkCanvasEditingMode.Ink;
            }
        }

        private void ScrollFrame_TouchMove(object sender, TouchEventArgs e)
        {
            DebugLabel2.Content = FirstFingerId;
            if (FingerDown && e.TouchDevice.Id == FirstFingerId)
            {
                Point MousePoint = e.GetTouchPoint(ScrollFrame).Position;
                Thickness t = ImageGrid.Margin;
                // Scrolls at half the finger's speed: a 40-pixel drag moves the page 20 pixels.
                t.Top += (MousePoint.Y - MouseLastPoint.Y) / 2;
                ImageGrid.Margin = t;
                MouseLastPoint = e.GetTouchPoint(ScrollFrame).Position;
            }
        }

        private void ScrollFrame_TouchDown(object sender, TouchEventArgs e)
        {
            // A second finger while one is down does not replace the tracked finger.
            if (!FingerDown)
            {
                FirstFingerId = e.TouchDevice.Id;
                FingerDown = true;
                MouseLastPoint = e.GetTouchPoint(ScrollFrame).Position;
                ImageCanvas.EditingMode = InkCanvasEditingMode.None;
                DebugLabel1.Content = e.TouchDevice.Id;
            }
        }

        /// <summary>
        /// Widens the ink bounding box with every point of the new stroke, skipping points at or
        /// beyond the image edges so the crop stays inside the page. Confirm is enabled once the
        /// box holds a point inside the page; a stroke whose points are all skipped leaves it as is.
        /// </summary>
        private void ImageCanvas_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            for(int i = 0; i < e.Stroke.StylusPoints.Count; i ++)
            {
                if(e.Stroke.StylusPoints[i].X > Image_Right)
                {
                    if(e.Stroke.StylusPoints[i].X > 0)
                    {
                        if (e.Stroke.StylusPoints[i].X < ImageGrid.Width)
                        {
                            Image_Right = e.Stroke.StylusPoints[i].X;
                        }
                    }
                }
                if(e.Stroke.StylusPoints[i].X < Image_Left)
                {
                    if (e.Stroke.StylusPoints[i].X > 0)
                    {
                        if (e.Stroke.StylusPoints[i].X < ImageGrid.Width)
                        {
                            Image_Left = e.Stroke.StylusPoints[i].X;
                        }
                    }
                }
                if (e.Stroke.StylusPoints[i].Y < Image_Top)
                {
                    if (e.Stroke.StylusPoints[i].Y > 0)
                    {
                        if (e.Stroke.StylusPoints[i].Y < ImageGrid.Height)
                        {
                            Image_Top = e.Stroke.StylusPoints[i].Y;
                        }
                    }
                }
                if (e.Stroke.StylusPoints[i].Y > Image_Bottom)
                {
                    if (e.Stroke.StylusPoints[i].Y > 0)
                    {
                        if (e.Stroke.StylusPoints[i].Y < ImageGrid.Height)
                        {
                            Image_Bottom = e.Stroke.StylusPoints[i].Y;
                        }
                    }
                }
            }
            // Example: the first stroke has one point at (120, 50); X beats both Right (0) and
            // Left (9999), so Left = Right = 120, likewise Top = Bottom = 50, and Confirm turns
            // on.
            ConfirmButton.IsEnabled = Image_Left <= Image_Right && Image_Top <= Image_Bottom;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ms.Close();
            ms.Dispose();
            // Closing the window ends the whole process, so any work that must happen must run
            // before Close().
            System.Environment.Exit(0);
        }

        private void WidthRadio_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton temp = sender as RadioButton;
            // The button's Tag is parsed as the pen size and used for both width and height,
            // giving a round tip.
            ImageCanvas.DefaultDrawingAttributes.Width = Convert.ToDouble(temp.Tag);
            ImageCanvas.DefaultDrawingAttributes.Height = Convert.ToDouble(temp.Tag);
        }

        private void ColorRadio_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton temp = sender as RadioButton;
            // Tag must hold a Color; any other object makes this cast throw InvalidCastException.
            ImageCanvas.DefaultDrawingAttributes.Color = (Color)temp.Tag;
        }

        private void PenSettingGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragSettingGrid = true;
            // Stores where inside the panel it was grabbed, so the panel keeps that point under
            // the cursor while moving.
            MouseLastPoint = e.GetPosition(PenSettingGrid);
        }

        private void PenSettingGrid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (DragSettingGrid)
            {
                Point MousePoint = e.GetPosition(OutterFrame);
                // Example: grabbed at (20, 10) within the panel, cursor at (300, 200) in
                // OutterFrame gives margin Left 280, Top 190.
                MousePoint.X -= MouseLastPoint.X;
                MousePoint.Y -= MouseLastPoint.Y;
                Thickness t = PenSettingGrid.Margin;
                t.Top = MousePoint.Y;
                t.Left = MousePoint.X;
                PenSettingGrid.Margin = t;
            }
        }

        private void PenSettingGrid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Leaving the panel ends the drag, so a cursor that moves faster than the panel drops
            // it.
            DragSettingGrid = false;
        }

        private void PenSettingGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            DragSettingGrid = false;
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // SaveImage must run first because ComposeJSONString embeds SignatureBase64 when
            // Success is true.
            SaveImage();
            ComposeJSONString(true);
            MainForm.ReadyToClose = true;
            // The window is hidden right away; the files are written while it is hidden, and
            // Close() then exits the process.
            Hide();
            StreamWriter sw,sw1;
            string Size;
            try
            {
                sw = new StreamWriter(MainForm.BelneTorPath + "\\Data.txt");
                sw.Flush();
                sw.WriteLine(MainForm.JSONString);
                sw.Flush();
                sw.Close();
                sw.Dispose();
                sw1 = new StreamWriter(MainForm.BelneTorPath + "\\Size.txt");
                sw1.Flush();
                // Size.txt holds the JSON length plus one, written as decimal text.
                Size = (MainForm.JSONString.Length + 1).ToString();
                sw1.WriteLine(Size);
                sw1.Flush();
                sw1.Close();
                sw1.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel stores the literal "Cancel" as the signature and builds the JSON with Success
            // false, so every text field reads "Cancel".
            MainForm.SignatureBase64 = "Cancel";
            ComposeJSONString(false);
            MainForm.ReadyToClose = true;
            Hide();
            StreamWriter sw;
            StreamWriter sw1;
            string Size;
            try
            {
                sw = new StreamWriter(MainForm.BelneTorPath + "\\Data.txt");
                sw.Flush();
                sw.WriteLine(MainForm.JSONString);
                sw.Flush();
                sw.Close();
                sw.Dispose();
                sw1 = new StreamWriter(MainForm.BelneTorPath + "\\Size.txt");
                sw1.Flush();
                Size = (MainForm.JSONString.Length + 1).ToString();
                sw1.WriteLine(Size);
                sw1.Flush();
                sw1.Close();
                sw1.Dispose();
            }
            catch (TimeoutException ex)
            {
                MessageBox.Show("作業逾時");
            }
            catch (IOException ex)
            {
                MessageBox.Show(ex.ToString());
            }
            Close();
        }

        public bool HasTouchInput()
        {
            // Returns true as soon as any tablet device reports touch; false when none do,
            // including when there are none.
            foreach (Object o in Tablet.TabletDevices)
            {
                if (((TabletDevice)o).Type == TabletDeviceType.Touch)
                {
                    return true;
                }
            }
            return false;
        }

        private void SaveImage()
        {
            // The rectangle drawn below takes its size from the canvas's descendant bounds.
            Rect bounds = VisualTreeHelper.GetDescendantBounds(ImageCanvas);
            double dpi = 96d;

            // Confirm is enabled only once an ink point was in range, so the box is not inverted.
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)(Image_Right - Image_Left + ImageCanvas.DefaultDrawingAttributes.Width * 2), (int)(Image_Bottom - Image_Top + ImageCanvas.DefaultDrawingAttributes.Height * 2), dpi, dpi, System.Windows.Media.PixelFormats.Default);
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                VisualBrush vb = new VisualBrush(ImageCanvas);
                // Shifting the canvas by -Left + pen width puts the box's left edge at one pen
                // width in, leaving a one-pen margin on each side; with Left 100 and pen 1 the
                // canvas starts at x = -99.
                dc.DrawRectangle(vb, null, new Rect(new System.Windows.Point(-Image_Left + ImageCanvas.DefaultDrawingAttributes.Width, -Image_Top + ImageCanvas.DefaultDrawingAttributes.Height), bounds.Size));
            }
            rtb.Render(dv);

            BitmapEncoder pngEncoder = new PngBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(rtb));

            using (var fs = new MemoryStream())
            {
                pngEncoder.Save(fs);
                MainForm.SignatureBase64 = Convert.ToBase64String(fs.ToArray());
            }
        }

        private void ComposeJSONString(bool Success)
        {
            try
            {
                // Built by plain concatenation, so nothing in the values is escaped; the base64
                // text and numbers contain no quotes.
                MainForm.JSONString = "{\"MaxPressure\":\"" + (Success ? "NoPressure" : "Cancel") + "\"";
                MainForm.JSONString += ",\"SignatureImage\":";
                MainForm.JSONString += "\"";
                MainForm.JSONString += Success ? MainForm.SignatureBase64 : "Cancel";
                MainForm.JSONString += "\"";
                MainForm.JSONString += ",\"SignatureData\":";
                MainForm.JSONString += Success ? "\"NoSignatureContent\"" : "\"Cancel\"";
                // Width and Height repeat the crop size from SaveImage, written as text by
                // double.ToString.
                MainForm.JSONString += ",\"Width\":\"" + (Image_Right - Image_Left + ImageCanvas.DefaultDrawingAttributes.Width * 2) + "\"";
                MainForm.JSONString += ",\"Height\":\"" + (Image_Bottom - Image_Top + ImageCanvas.DefaultDrawingAttributes.Height * 2) + "\"";
                // The position moves back by one pen width to match the margin in the crop, unless
                // that would go negative; for Top 0.5 and pen 1, 0.5 - 1 < 0, so 0.5 is kept.
                MainForm.JSONString += ",\"positionY\":\"" + ((Image_Top - ImageCanvas.DefaultDrawingAttributes.Height) < 0? Image_Top : (Image_Top - ImageCanvas.DefaultDrawingAttributes.Height)) + "\"";
                MainForm.JSONString += ",\"positionX\":\"" + ((Image_Left - ImageCanvas.DefaultDrawingAttributes.Width) < 0? Image_Left : (Image_Left - ImageCanvas.DefaultDrawingAttributes.Width)) + "\"";
                MainForm.JSONString += "}";
            }
            catch
            {
                // On any exception the JSON carries "Error" markers and falls back to the full
                // image size, with no position fields.
                MainForm.JSONString = "{\"MaxPressure\":\"Error";
                MainForm.JSONString += "\",\"SignatureImage\":";
                MainForm.JSONString += "\"Error\"";
                MainForm.JSONString += ",\"SignatureData\":";
                MainForm.JSONString += "\"Error\"";
                MainForm.JSONString += ",\"Width\":\"" + ImageGrid.Width + "\"";
                MainForm.JSONString += ",\"Height\":\"" + ImageGrid.Height + "\"";
                MainForm.JSONString += "}";
            }
            // Splits JSONString into 4096-character chunks appended to MainForm.JSONList; nothing
            // here clears the list first.
            int Offset = 0, BlockSize = 4096;
            while (true)
            {
                // The last chunk takes the remainder: 10000 characters gives 4096, 4096 and 1808,
                // and exactly 4096 gives one chunk.
                if (Offset + BlockSize >= MainForm.JSONString.Length)
                {
                    MainForm.JSONList.Add(MainForm.JSONString.Substring(Offset, MainForm.JSONString.Length - Offset));
                    break;
                }
                MainForm.JSONList.Add(MainForm.JSONString.Substring(Offset, BlockSize));
                Offset += BlockSize;
            }
        }
    }
}
