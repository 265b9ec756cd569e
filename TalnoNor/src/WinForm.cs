/*
 * Acts as an invisible host form: the constructor parses a JSON parameter string into signing
 * settings, then opens one of three capture windows chosen by Device_Name and passes itself to it.
 * WriteAnswer turns a result into a compact JSON string, keeps it whole in JSONString and in
 * 4096-character pieces in JSONList, writes Data.txt and Size.txt under BelneTorPath, and sets
 * ReadyToClose. SigningFormClosed clears WPFForm_State and, inside a running message loop, queues
 * CloseEverything, which closes whichever capture window exists and then this form. If parsing
 * fails, the constructor writes an "Error" answer and closes the form as soon as it is shown.
 */
using Microsoft.Win32;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalnoNor
{
    public partial class WinForm : Form
    {
        /// <summary>
        /// Only one of these three is created, picked by Device_Name; the other two stay null,
        /// which CloseEverything tolerates.
        /// </summary>
        private Window_s_API WPFForm;
        private STUSignatureForm STUForm;
        private FullPage FullPageForm;


        public string SignatureContent;
        public string SignatureBase64;
        public bool WPFForm_State = true;
        /// <summary>
        /// False after construction, set to true at the end of WriteAnswer, even when writing the
        /// files failed.
        /// </summary>
        public bool ReadyToClose;


        /// <summary>
        /// Signature area geometry from the Left, Top, Width and Height keys, each 0 when its key
        /// is absent.
        /// </summary>
        internal double SignLeft;
        internal double SignTop;
        internal double SignWidth;
        internal double SignHeight;
        public int PenWidth = 2;
        internal double ImageOffset;
        internal int Countdown;
        internal double server_timestamp;
        internal int DocCount;
        /// <summary>
        /// Built from penColor, for example "#FF8800" gives R=255, G=136, B=0; falls back to
        /// Colors.Blue if the hex cannot be converted.
        /// </summary>
        internal System.Windows.Media.Color penColorRGB;
        internal string Cert;
        internal bool FullScreen = true;
        internal string penColor = "#0000FF";
        internal string doc_digest = "";

        public string JSONString = "";
        /// <summary>
        /// Every WriteAnswer call appends pieces here without clearing earlier ones.
        /// </summary>
        public System.Collections.Generic.List<string> JSONList = new System.Collections.Generic.List<string>();

        internal string data_binding = "";
        internal string Description = "";
        /// <summary>
        /// Replaced by currentPath in the constructor; WriteAnswer appends a backslash and the file
        /// name to it.
        /// </summary>
        internal string BelneTorPath = "C:\\tmp\\";




        /// <summary>
        /// 簽署表單
        /// </summary>
        /// <param name="JSONString">JSON格式的參數</param>
        /// <param name="currentPath">執行檔位置</param>
        public WinForm(string JSONString, string currentPath)
        {
            try
            {
                InitializeComponent();
                // Malformed JSON throws here and goes straight to the outer catch, so no capture
                // window is opened.
                var signjson = Newtonsoft.Json.Linq.JObject.Parse(JSONString);
                Newtonsoft.Json.Linq.JToken JsonToken = null;
                int penwidth = 2;
                string bandinstr = null;


                Program.WriteLog(Log.Mode.LogMode.INFO, "Get device name");
                // Each key follows one pattern: GetValue returns null for a missing key, which
                // selects the default shown after the "?".
                string devicename = (JsonToken = signjson.GetValue("Device_Name")) == null ? null : JsonToken.ToString();
                Program.WriteLog(Log.Mode.LogMode.INFO, "Get image base64");
                string imgbase64 = (JsonToken = signjson.GetValue("ImageBase64")) == null ? null : JsonToken.ToString();
                BelneTorPath = currentPath;
                Cert = (JsonToken = signjson.GetValue("Cert")) == null ? null : JsonToken.ToString();
                SignLeft = Convert.ToDouble((JsonToken = signjson.GetValue("Left")) == null ? "0" : JsonToken.ToString());
                Program.WriteLog(Log.Mode.LogMode.INFO, "SignLeft: " + SignLeft);

                SignTop = Convert.ToDouble((JsonToken = signjson.GetValue("Top")) == null ? "0" : JsonToken.ToString());
                Program.WriteLog(Log.Mode.LogMode.INFO, "SignTop: " + SignTop);

                SignWidth = Convert.ToDouble((JsonToken = signjson.GetValue("Width")) == null ? "0" : JsonToken.ToString());
                Program.WriteLog(Log.Mode.LogMode.INFO, "SignWidth: " + SignWidth);


                SignHeight = Convert.ToDouble((JsonToken = signjson.GetValue("Height")) == null ? "0" : JsonToken.ToString());
                Program.WriteLog(Log.Mode.LogMode.INFO, "SignHeight: " + SignHeight);


                // Must be an integer literal; a value such as "12.5" throws rather than rounding.
                Countdown = Convert.ToInt32((JsonToken = signjson.GetValue("Countdown")) == null ? "0" : JsonToken.ToString());
                Program.WriteLog(Log.Mode.LogMode.INFO, "Countdown: " + Countdown);


                doc_digest = (JsonToken = signjson.GetValue("Hash")) == null ? "No document digest" : JsonToken.ToString();
                Program.WriteLog(Log.Mode.LogMode.INFO, "doc_digest: " + doc_digest);

                data_binding = (JsonToken = signjson.GetValue("DataBinding")) == null ? "No binding data" : JsonToken.ToString();
                Program.WriteLog(Log.Mode.LogMode.INFO, "data_binding: " + data_binding);

                if (bandinstr != null)
                {
                    data_binding = System.Web.HttpUtility.UrlDecode(bandinstr);
                }


                // -1 stands in when TimeStamp is absent, as DocCount below also uses.
                server_timestamp = Convert.ToDouble((JsonToken = signjson.GetValue("TimeStamp")) == null ? "-1" : JsonToken.ToString());
                Program.WriteLog(Log.Mode.LogMode.INFO, "timestamp: " + server_timestamp);

                string FullScreenstr = (JsonToken = signjson.GetValue("isfullscreen")) == null ? "true" : JsonToken.ToString();
                // Only the exact text "false" turns full screen off; any other value, or a missing
                // key, keeps it on.
                if (FullScreenstr.CompareTo("false") == 0)
                {
                    FullScreen = false;
                }
                else
                {
                    FullScreen = true;
                }

                penColor = (JsonToken = signjson.GetValue("PenColor")) == null ? "#0000FF" : JsonToken.ToString();
                // The value must be 7 characters starting with '#'. Non-hex digits such as
                // "#GG0000" still pass here and are caught by the conversion below.
                if (penColor.Length != 7 || penColor == null || !penColor.StartsWith("#"))
                {
                    Program.WriteLog(Log.Mode.LogMode.INFO, "Using default pen color");
                    penColor = "#0000FF";
                }
                Program.WriteLog(Log.Mode.LogMode.INFO, "penColor: " + penColor);
                DocCount = Convert.ToInt32((JsonToken = signjson.GetValue("DocCount")) == null ? "-1" : JsonToken.ToString());
                Program.WriteLog(Log.Mode.LogMode.INFO, "DocCount: " + DocCount);


                try
                {
                    // Each two-digit channel is converted on its own; a FormatException from any
                    // of them selects blue, while penColor keeps the rejected text.
                    penColorRGB = System.Windows.Media.Color.FromArgb(255, StringToByteArray(penColor.Substring(1, 2))[0], StringToByteArray(penColor.Substring(3, 2))[0], StringToByteArray(penColor.Substring(5, 2))[0]);
                }
                catch
                {
                    Program.WriteLog(Log.Mode.LogMode.INFO, "Using default pen color");
                    penColorRGB = System.Windows.Media.Colors.Blue;
                }

                // Defaults to 50 when ImageOffset is absent.
                ImageOffset = Convert.ToDouble((JsonToken = signjson.GetValue("ImageOffset")) == null ? "50" : JsonToken.ToString());
                Program.WriteLog(Log.Mode.LogMode.INFO, "ImageOffset: " + ImageOffset);
                try
                {
                    // The description arrives as Base64 of UTF-8 text; a decoding failure only
                    // empties Description instead of aborting the constructor.
                    JsonToken = signjson.GetValue("description");
                    if (JsonToken != null)
                    {
                        bandinstr = JsonToken.ToString();
                        Program.WriteLog(Log.Mode.LogMode.INFO, "Description base64: " + bandinstr);
                        Description = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(bandinstr));
                        Program.WriteLog(Log.Mode.LogMode.INFO, "Description: " + Description);
                    }
                    else
                    {
                        Description = "";
                    }
                }
                catch (Exception)
                {
                    Program.WriteLog(Log.Mode.LogMode.INFO, "Sign view description decoded fail");
                    Description = "";
                }

                // Together with the Shown handler hiding it, this keeps the host form out of sight
                // while a capture window is open.
                this.WindowState = FormWindowState.Minimized;
                this.ShowInTaskbar = false;
                Program.WriteLog(Log.Mode.LogMode.INFO, "Device_Name: " + devicename);
                ReadyToClose = false;


                if (penwidth != 0)
                {
                    PenWidth = penwidth;
                }

                // "Wacom_STU" opens a topmost STU window, "FullPage" the full-page window, and any
                // other value, including a missing key, Window_s_API.
                if (devicename == "Wacom_STU")
                {
                    STUForm = new STUSignatureForm(this, imgbase64);
                    STUForm.TopLevel = true;
                    STUForm.TopMost = true;
                    STUForm.Show();
                }
                else if (devicename == "FullPage")
                {
                    FullPageForm = new FullPage(this, imgbase64);
                    FullPageForm.Show();
                }
                else
                {
                    WPFForm = new Window_s_API(this, imgbase64);
                    WPFForm.Show();
                }

                timer1.Interval = 1000;
                timer1.Start();

            }
            catch(Exception e)
            {
                // Any exception above, including malformed JSON or a non-numeric field, lands
                // here. It logs the raw input and answers "Error", as no capture window opens.
                Program.WriteLog(Log.Mode.LogMode.INFO, "JSONString: \n" + JSONString);
                Program.WriteLog(Log.Mode.LogMode.INFO, e.ToString());
                // Set again because the exception may have occurred before BelneTorPath was
                // assigned, and WriteAnswer needs it for the file paths.
                BelneTorPath = currentPath;
                WriteAnswer("Error", "Error", "Error");
                // A form cannot close itself inside its constructor, so closing is deferred to the
                // Shown event, where SigningFormClosed queues CloseEverything.
                Shown += (sender, args) => SigningFormClosed();
            }

        }

        private void WinForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Console.WriteLine("form close");
        }

        private void WinForm_Shown(object sender, EventArgs e)
        {
            // Hides the form the moment it first appears.
            this.Hide();
        }

        // 輸出簽章資訊
        public string Get_SignatureData()
        {

            // Returns the public field as is, null if it was never assigned.
            return SignatureContent;
        }
        // 輸出簽章影像
        public string Get_SignatureImageBase64()
        {

            // Holds the image text last passed to WriteAnswer, "Error" on the failure path.
            return SignatureBase64;
        }

        public bool Get_Form_State()
        {
            // True from construction until SigningFormClosed runs.
            return WPFForm_State;
        }


        // 回傳簽署結果：寫入 JSONString 與 JSONList（每段 4096 字元），並輸出 Data.txt 與 Size.txt（長度 + 1）
        internal void WriteAnswer(object MaxPressure, string SignatureImage, string SignatureData)
        {
            SignatureBase64 = SignatureImage;
            // Formatting.None yields single-line JSON, so Data.txt holds one line plus a newline.
            JSONString = new Newtonsoft.Json.Linq.JObject(
                new Newtonsoft.Json.Linq.JProperty("MaxPressure", MaxPressure),
                new Newtonsoft.Json.Linq.JProperty("SignatureImage", SignatureImage),
                new Newtonsoft.Json.Linq.JProperty("SignatureData", SignatureData)).ToString(Newtonsoft.Json.Formatting.None);
            // For a 9000-character string this adds pieces of 4096, 4096 and 808 characters; an
            // empty string adds none.
            for (int i = 0; i < JSONString.Length; i += 4096)
            {
                JSONList.Add(JSONString.Substring(i, Math.Min(4096, JSONString.Length - i)));
            }
            // A write failure is shown in a message box and not rethrown, so ReadyToClose is still
            // set.
            try
            {
                System.IO.File.WriteAllText(BelneTorPath + "\\Data.txt", JSONString + Environment.NewLine);
                // Size.txt records the JSON length plus one, for example 9001 for 9000 characters.
                System.IO.File.WriteAllText(BelneTorPath + "\\Size.txt", (JSONString.Length + 1) + Environment.NewLine);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            ReadyToClose = true;
        }

        // 簽署視窗已關閉：由 Program.Main 的 Application.Run 執行時關閉本表單以結束程式；ZalreVo.ShowForm 會自行關閉本表單
        internal void SigningFormClosed()
        {
            // Cleared first so Get_Form_State reports false even before the close runs.
            WPFForm_State = false;
            // Application.MessageLoop is true only while this thread runs a message loop.
            // BeginInvoke posts CloseEverything to run after the current event handler returns,
            // not in the middle of it; without a loop nothing is closed here.
            if (Application.MessageLoop)
            {
                BeginInvoke(new Action(CloseEverything));
            }
        }

        //關閉簽署表單，關閉視窗
        public void CloseSigningForm()
        {
            // Closes synchronously on the calling thread, unlike the queued close in
            // SigningFormClosed.
            CloseEverything();
        }



        #region 轉換

        //16轉2進制

        public byte[] StringToByteArray(string hex)
        {
            // Lowercases and strips "0x", then converts two digits at a time, so "ff" gives one
            // byte, 255. Non-hex digits throw FormatException, and an odd length throws
            // ArgumentOutOfRangeException at the last Substring.
            hex = hex.ToLower().Replace("0x", "");
            int hexlength = hex.Length;
            byte[] bytearray = new byte[hexlength / 2];
            for (int i = 0; i < hexlength; i += 2)
            {
                bytearray[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return bytearray;
        }




        //關閉簽名表單 關閉視窗

        public void CloseEverything()
        {

            // Close on a form that was never created throws NullReferenceException. Each close is
            // therefore wrapped on its own, so one missing window does not stop the others from
            // closing.
            try
            {
                STUForm.Close();
            }
            catch
            {
                Console.WriteLine("STUForm is already closed or not open");
            }
            try
            {
                WPFForm.Close();
            }
            catch
            {
                Console.WriteLine("WPFForm is already closed or not open");
            }
            try
            {
                FullPageForm.Close();
            }
            catch
            {
                Console.WriteLine("FullPageForm is already closed or not open");
            }

            // Clearing the references makes a repeated call find nothing to close; each Close then
            // lands in its catch.
            STUForm = null;
            WPFForm = null;
            FullPageForm = null;
            Console.WriteLine("Next commend: Close()!!");
            this.Show();
            this.Close(); 
        }
        #endregion

        private void timer1_Tick(object sender, EventArgs e)
        {
            
        }

    }
}
