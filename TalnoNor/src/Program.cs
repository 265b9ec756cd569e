/*
 * Entry point of a helper that talks to its caller through text files in one folder, taken from
 * the first argument or C:\tmp by default. Main reads a single JSON line from Image.txt and picks
 * an action by its functionname value: SignDocument runs the signing form, and DetectDevice echoes
 * the request back. Replies written here go to Data.txt, with Size.txt holding that reply's length
 * plus one. When an exception other than a timeout escapes, the folder's entries are logged and an
 * error JSON is written the same way. All WriteLog overloads end in one lazily created, shared log
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Windows.Input;
using System.IO;
using System.Diagnostics;
using LogMode = Log.Mode.LogMode;
namespace TalnoNor
{
    class Program
    {
        /// <summary>
        /// Created on the first read of Log and reused after that; the WriteLog overloads set
        /// FileName on this one shared instance.
        /// </summary>
        private static Log.ILog _Log;

        /// <summary>
        /// Each access also prunes and rotates the log files before returning the shared instance.
        /// </summary>
        protected static Log.ILog Log
        {
            get
            {
                if (_Log == null)
                {
                    _Log = new Log.WindowLog("CGPDF");
                }
                _Log.Delete(7);
                _Log.Backup(5);
                _Log.DirectoryPath = Application.StartupPath;
                _Log.DeleteBackup(7);
                return _Log;
            }
        }

        /// <summary>
        /// Passes a null file name, so the log keeps its current file name and writes at INFO
        /// level.
        /// </summary>
        protected void WriteLog(string Message)
        {
            WriteLog(null, Message);
        }

        /// <summary>
        /// A null or empty FileName leaves the log's file name as it is; any other value replaces
        /// it before the message is written.
        /// </summary>
        protected static void WriteLog(string FileName, string Message)
        {
            if (FileName != null && FileName.Length > 0)
            {
                Log.FileName = FileName;
            }
            Log.WriteLog(LogMode.INFO, Message);
        }

        /// <summary>
        /// Prefixes the message with the line number and caller, e.g. lineNumber 42, caller "Main"
        /// and message "x" give "42 (Main), x"; Main passes neither, so its messages read "0 (),
        /// ...".
        /// </summary>
        public static void WriteLog(Log.Mode.LogMode Mode, string Message, int lineNumber = 0, string caller = null)
        {
            WriteLog(Mode, null, lineNumber.ToString() + " (" + caller + "), " + Message);
        }

        protected static void WriteLog(Log.Mode.LogMode Mode, string FileName, string Message)
        {
            if (FileName != null && FileName.Length > 0)
            {
                Log.FileName = FileName;
            }
            Log.WriteLog(Mode, Message);
        }

        /// <summary>
        /// Puts each parameter's value, single-quoted, into the message in place of its name, for
        /// logging only.
        /// </summary>
        protected void WriteLog(Log.Mode.LogMode Mode, string Message, List<IDataParameter> SqlParamList)
        {
            // Each parameter name found in the message is replaced by its quoted value, e.g. "@id"
            // with value 5 turns "Id=@id" into "Id='5'"; a parameter whose Value is null makes
            // ToString throw.
            for (int i = 0; i < SqlParamList.Count; i++)
            {
                if (Message.Contains(SqlParamList[i].ParameterName))
                {
                    Message = Message.Replace(SqlParamList[i].ParameterName, string.Format("'{0}'", SqlParamList[i].Value.ToString()));
                }
            }
            WriteLog(Mode, null, Message);
        }

        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                WriteLog(LogMode.DEBUG, "Signing program actived");
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                WriteLog(LogMode.DEBUG, "image loading");
                // The first argument replaces the default folder, and Image.txt, Data.txt and
                // Size.txt are all looked up under it.
                String ImageData, Data, Path = @"C:\tmp";
                StreamWriter sw, sw1;
                string Size;
                if (args.Length != 0)
                {
                    Path = args[0];
                }
                StreamReader Sr;
                // A missing file throws here and is handled by the general catch below; the null
                // branch that follows is never taken.
                Sr = new StreamReader(Path + @"\Image.txt");
                if (Sr == null)
                {
                    WriteLog(LogMode.DEBUG, "Image buffer not found");
                    Data = "{\"MaxPressure\":\"Error";
                    Data += "\",\"SignatureImage\":";
                    Data += "\"Error\"";
                    Data += ",\"SignatureData\":";
                    Data += "\"Error\"}";
                    try
                    {
                        WriteLog(LogMode.DEBUG, "returning error msg");
                        sw = new StreamWriter(Path + @"\Data.txt");
                        if (sw == null)
                        {
                            WriteLog(LogMode.ERROR, "returning error msg fail (Read buffer)");
                            return;
                        }
                        sw.Flush();
                        sw.WriteLine(Data);
                        sw.Flush();
                        sw.Close();
                        sw.Dispose();
                        sw1 = new StreamWriter(Path + @"\Size.txt");
                        if (sw1 == null)
                        {
                            WriteLog(LogMode.ERROR, "returning error fail (Read buffer)");
                            return;
                        }
                        sw1.Flush();
                        Size = (Data.Length + 1).ToString();
                        sw1.WriteLine(Size);
                        sw1.Flush();
                        sw1.Close();
                        sw1.Dispose();
                    }
                    catch (TimeoutException ex)
                    {
                        WriteLog(LogMode.DEBUG, "write error msg time out");
                        MessageBox.Show("作業逾時");
                    }
                    return;
                }
                WriteLog(LogMode.DEBUG, "image loaded!");
                // Only the first line is read, so the whole request must sit on one line.
                ImageData = Sr.ReadLine();
                Sr.Close();
                Sr.Dispose();
                // The key is parsed again for the else-if; a functionname that matches neither
                // branch writes no reply, and a request the parser cannot split throws into the
                // general catch below.
                if (GetStringFromJSON(ImageData, "functionname") == "SignDocument")
                {
                    // Run blocks until the form's message loop ends.
                    Application.Run(new WinForm(ImageData, Path));
                }
                else if (GetStringFromJSON(ImageData, "functionname") == "DetectDevice")
                {
                    // The detection result is discarded; the request line itself is echoed back as
                    // the answer.
                    HasTouchInput();
                    // The null checks below never fire because a failed open throws; an
                    // IOException skips this catch and reaches the general handler, which then
                    // writes the error reply instead.
                    try
                    {
                        sw = new StreamWriter(Path + @"\Data.txt");
                        if (sw == null)
                        {
                            WriteLog(LogMode.DEBUG, "returning error msg fail (DetectDevice)");
                            return;
                        }
                        sw.Flush();
                        sw.WriteLine(ImageData);
                        sw.Flush();
                        sw.Close();
                        sw.Dispose();
                        sw1 = new StreamWriter(Path + @"\Size.txt");
                        if (sw1 == null)
                        {
                            WriteLog(LogMode.DEBUG, "returning error fail (DetectDevice)");
                            return;
                        }
                        sw1.Flush();
                        // The echoed line's length plus one, e.g. a 40-character request writes
                        // "41".
                        Size = (ImageData.Length + 1).ToString();
                        sw1.WriteLine(Size);
                        sw1.Flush();
                        sw1.Close();
                        sw1.Dispose();
                    }
                    catch (TimeoutException ex)
                    {
                        WriteLog(LogMode.DEBUG, "write error msg time out");
                        MessageBox.Show("作業逾時");
                    }
                }
            }
            catch (TimeoutException ex)
            {
                // A timeout here ends Main without writing any reply file, unlike the general
                // handler below.
                WriteLog(LogMode.DEBUG, "write error msg time out");
                MessageBox.Show("作業逾時");
            }
            catch (Exception ex)
            {
                // Rebuilt because the try block's Path is out of scope here; it uses the same
                // default and override.
                String Path = @"C:\tmp";
                if (args.Length != 0)
                {
                    Path = args[0];
                }
                try
                {
                    foreach (string f in Directory.GetFileSystemEntries(Path))
                    {
                        WriteLog(LogMode.DEBUG, "Contain File: " + f);
                    }
                }
                catch
                {
                    // The folder may be the very cause (missing or inaccessible); listing it is
                    // only for the log.
                }
                WriteLog(LogMode.DEBUG, "Exception msg" + ex.ToString());
                // The message box blocks, so the error reply files are written only after the user
                // dismisses it.
                MessageBox.Show("資料傳輸有誤，請檢查網路連線。\nerror code: 5001 \n" + ex.ToString());
                String Data = "{\"MaxPressure\":\"Error";
                Data += "\",\"SignatureImage\":";
                Data += "\"Error\"";
                Data += ",\"SignatureData\":";
                Data += "\"Error\"}";

                StreamWriter sw;
                StreamWriter sw1;
                string Size;
                // If writing the error reply also fails, the failure is only logged and Main
                // returns normally.
                try
                {
                    sw = new StreamWriter(Path + @"\Data.txt");
                    if (sw == null)
                    {
                        WriteLog(LogMode.DEBUG, "returning error msg fail (Exception)");
                        return;
                    }
                    sw.Flush();
                    sw.WriteLine(Data);
                    sw.Flush();
                    sw.Close();
                    sw.Dispose();
                    sw1 = new StreamWriter(Path + @"\Size.txt");
                    if (sw1 == null)
                    {
                        WriteLog(LogMode.DEBUG, "returning error fail (Exception)");
                        return;
                    }
                    sw1.Flush();
                    Size = (Data.Length + 1).ToString();
                    sw1.WriteLine(Size);
                    sw1.Flush();
                    sw1.Close();
                    sw1.Dispose();
                }
                catch (TimeoutException tex)
                {
                    MessageBox.Show("作業逾時");
                }
                catch (Exception wex)
                {
                    WriteLog(LogMode.DEBUG, "returning error msg fail (Exception) " + wex.Message);
                }
            }
        }

        /// <summary>
        /// Only digitizers of type Touch count, so a machine with only a stylus tablet, or no
        /// tablet devices at all, returns false.
        /// </summary>
        public static bool HasTouchInput()
        {
            foreach (Object o in Tablet.TabletDevices)
            {
                if (((TabletDevice)o).Type == TabletDeviceType.Touch)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Minimal parser: drops the first and last characters, splits on commas and quotes, and
        /// only works for flat string values holding no commas or quotes. Key matching ignores
        /// case.
        /// </summary>
        private static string GetStringFromJSON(string JSONString, string Key)
        {
            // A null input gives null, but a string shorter than two characters throws at
            // Substring.
            if (JSONString == null) { return null; }
            JSONString = JSONString.Substring(1, JSONString.Length - 2);
            if (JSONString == null) { return null; }
            // Example: {"functionname":"SignDocument"} loses its braces, and splitting on quotes
            // gives "", functionname, ":", SignDocument, "", so index 1 is the key and index 3 the
            // value; the first matching key wins.
            string[] Arguments = JSONString.Split(',');
            foreach (string Argument in Arguments)
            {
                string[] Contents = Argument.Split('"');
                // Throws on a pair with no quotes, because Contents then has only one element.
                if (string.Compare(Contents[1], Key, true) == 0) { return Contents[3]; }
            }
            return null;
        }
    }
}
