using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Forms;
using wgssSTU;

namespace TalnoNor
{
    /// <summary>
    /// Wacom STU 簽名板簽署表單：簽名板的筆跡畫在表單的簽名區
    /// </summary>
    public partial class STUSignatureForm : Form
    {
        private WinForm MainForm = null;
        private Tablet tablet = new Tablet();
        private Bitmap Ink;
        private Pen InkPen;
        private Point? LastPoint;
        private int MaxPressure;
        private StringBuilder Points = new StringBuilder();

        /// <summary>
        /// Shows the image (base64) as the panel's background; the strokes are drawn on a
        /// transparent bitmap of the panel's size in WinForm's pen colour and width.
        /// </summary>
        public STUSignatureForm(WinForm temp, string ImageBase64)
        {
            InitializeComponent();
            MainForm = temp;
            DescriptionLabel.Text = MainForm.Description;
            SignPanel.BackgroundImage = new Bitmap(new MemoryStream(Convert.FromBase64String(ImageBase64)));
            Ink = new Bitmap(SignPanel.Width, SignPanel.Height);
            SignPanel.Image = Ink;
            System.Windows.Media.Color penColorRGB = MainForm.penColorRGB;
            InkPen = new Pen(Color.FromArgb(penColorRGB.R, penColorRGB.G, penColorRGB.B), MainForm.PenWidth);
        }

        /// <summary>
        /// Connects to the first pad; a pad that cannot be connected gives the "Error" answer.
        /// The captured points start with the pad's size and pressure range.
        /// </summary>
        private void STUSignatureForm_Shown(object sender, EventArgs e)
        {
            UsbDevices usbDevices = new UsbDevices();
            if (usbDevices.Count == 0 || !tablet.Connect(usbDevices[0]))
            {
                Program.WriteLog(Log.Mode.LogMode.ERROR, "STU pad connect fail");
                MainForm.WriteAnswer("Error", "Error", "Error");
                Close();
                return;
            }
            Points.AppendFormat("{0},{1},{2};", tablet.MaxX, tablet.MaxY, tablet.MaxPressure);
            tablet.PenData += Tablet_PenData;
        }

        private void Tablet_PenData(object sender, PenDataEventArgs e)
        {
            // Pen reports may come from another thread; drawing happens on the form's thread.
            BeginInvoke(new Action(() => DrawPenData(e)));
        }

        /// <summary>
        /// Records each report of a stroke (x, y, pressure, down) and draws pen-down moves scaled
        /// from the pad to the panel.
        /// </summary>
        private void DrawPenData(PenDataEventArgs e)
        {
            if (e.Down || LastPoint.HasValue)
            {
                Points.AppendFormat("{0},{1},{2},{3};", e.X, e.Y, e.Pressure, e.Down ? 1 : 0);
            }
            MaxPressure = Math.Max(MaxPressure, e.Pressure);
            if (!e.Down)
            {
                LastPoint = null;
                return;
            }
            Point point = new Point(e.X * Ink.Width / tablet.MaxX, e.Y * Ink.Height / tablet.MaxY);
            if (LastPoint.HasValue)
            {
                using (Graphics g = Graphics.FromImage(Ink))
                {
                    g.DrawLine(InkPen, LastPoint.Value, point);
                }
                SignPanel.Invalidate();
            }
            LastPoint = point;
        }

        private void ConfirmButton_Click(object sender, EventArgs e)
        {
            MainForm.SignatureContent = Points.ToString();
            using (MemoryStream ms = new MemoryStream())
            {
                Ink.Save(ms, ImageFormat.Png);
                MainForm.WriteAnswer(MaxPressure, Convert.ToBase64String(ms.ToArray()), MainForm.SignatureContent);
            }
            Close();
        }

        private void CancelSignButton_Click(object sender, EventArgs e)
        {
            MainForm.WriteAnswer("Cancel", "Cancel", "Cancel");
            Close();
        }

        private void STUSignatureForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            tablet.Disconnect();
            MainForm.SigningFormClosed();
        }
    }
}
