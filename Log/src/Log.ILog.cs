/*
 * Writes timestamped lines to log files in one folder, then rotates and prunes them. ILog holds
 * the shared settings that every call reads: the folder, the base file name, the Level filter,
 * FileKeepDay and MaxSize. Subclasses set the folder in their constructors. WriteLog builds a file
 * name, appends one UTF-8 line, then passes that file to Backup, which moves it into the LogBK
 * subfolder under a numbered name once it reaches MaxSize megabytes. Delete and DeleteBackup
 * remove old .log, .csv, .txt and .bk files from the log folder and the backup folder. Errors
 * along the way are either swallowed or written through WriteLog to LogError.log.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Text;

namespace Log
{
    #region ILog
    /// <summary>
    /// Declares no abstract members. A subclass only has to assign _DirectoryPath in its
    /// constructor; if that is left blank, the DirectoryPath getter falls back to StartupPath\Log.
    /// </summary>
    public abstract class ILog
    {
        #region 欄位 parameter        
        /// <summary>log 儲存路徑</summary>
        protected string _DirectoryPath = string.Empty;
        /// <summary>Log 檔案存放目錄</summary>
        public string DirectoryPath
        {
            // Each read has side effects: a null or whitespace path is replaced with
            // StartupPath\Log, and a missing folder is created, so simply reading this property
            // creates the folder on disk.
            get
            {
                if (_DirectoryPath == null || _DirectoryPath.Trim().Length == 0)
                {
                    _DirectoryPath = Path.Combine(Application.StartupPath, "Log");
                }

                if (!Directory.Exists(_DirectoryPath))
                {
                    Directory.CreateDirectory(_DirectoryPath);
                }

                return _DirectoryPath;
            }

            set
            {
                // Stores the value as given; a blank value is only replaced, and a missing folder
                // only created, on the next read.
                _DirectoryPath = value;
            }
        }
        /// <summary>備份檔儲存路徑</summary>
        public string BackupDirectoryPath
        {
            get
            {
                // Reading this creates the main log folder through DirectoryPath, but not LogBK
                // itself; Backup creates LogBK when it needs it.
                return Path.Combine(DirectoryPath, "LogBK");
            }
        }

        /// <summary>FileName_Date(yyyyMMdd)，不含副檔名</summary>
        private string _FileName = string.Empty;
        /// <summary>Log 檔案名稱 FileName_Date(yyyyMMdd)，若有指定AfterFileName則不會顯示日期</summary>
        public string FileName
        {
            get
            {
                return _FileName.Trim();
            }
            set
            {
                // Trim throws on null; both constructors only assign names that are non-null and
                // non-blank.
                _FileName = value.Trim();
            }
        }
        /// <summary>寫入模式 預設:1
        /// <para>1 - 一般狀態</para> 
        /// <para>2 - Debug 模式</para> 
        /// <para>3 - 發生錯誤</para> 
        /// </summary>
        private int _Level = 1;
        /// <summary>寫入模式 預設:1
        /// <para>1 - 一般狀態</para> 
        /// <para>2 - Debug 模式</para> 
        /// <para>3 - 發生錯誤</para> 
        /// </summary>
        public int Level
        {
            get
            {
                return _Level;
            }
            set
            {
                // Any int is accepted. WriteLog filters only on 2 and 3, so 0 or values above 3
                // let every message through, as 1 does.
                _Level = value;
            }
        }
        #endregion

        #region 方法 function

        /// <summary>取得設定檔路徑
        /// 設定檔路徑會偵測結尾有沒有"\\"，若沒有會自動補齊。
        /// 同時自動依File路徑的類型(ex:相對路徑)，自動補最後的符號，如果File路徑為絕對路徑，結尾會補"\\";相對路徑結尾補"/"。
        /// </summary>
        /// <param name="MyFilePath"></param>
        /// <param name="MyFileName"></param>
        /// <param name="IsAbsolutePath">Path是否為絕對路徑，true.是(\\)，false.否(/)</param>
        /// <returns></returns>
        public string RegroupLogPath(string MyFilePath, string MyFileName, bool IsAbsolutePath)
        {
            // Adds the separator only when it is missing, so ("C:\\Log", "a.txt", true) and
            // ("C:\\Log\\", "a.txt", true) both give C:\\Log\\a.txt.
            string tmpString = IsAbsolutePath ? "\\" : "/";

            if (!MyFilePath.EndsWith(tmpString))
            {
                return MyFilePath + tmpString + MyFileName;
            }

            return MyFilePath + MyFileName;
        }

        /// <summary>Log 檔案保留天數
        /// <para>以含保留天數的建構式建立時會自動刪除舊Log檔案，若要主動刪除，可用ILog.Delete。</para>
        /// </summary>
        public int FileKeepDay { get; set; }

        private bool CheckFileExtension(string FilePath)
        {
            if (FilePath.Length == 0)
            {
                return false;
            }
            else
            {
                // The comparison ignores case. Only these four extensions are ever deleted or
                // backed up, so any other files in the folders are left alone.
                return (FilePath.ToLower().EndsWith(".log") || FilePath.ToLower().EndsWith(".csv") || FilePath.ToLower().EndsWith(".txt") || FilePath.ToLower().EndsWith(".bk"));
            }
        }

        #region 刪除日誌 Log
        /// <summary>刪除 Log 檔案，依FileKeepDay判斷</summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        public bool Delete(string FilePath)
        {
            return Delete(FilePath, FileKeepDay);
        }
        /// <summary>刪除 Log_File 目錄中所有的 Log File</summary>
        /// <returns></returns>
        public int Delete()
        {
            return Delete(FileKeepDay);
        }
        /// <summary>刪除 Log_File 目錄中所有的 Log File</summary>
        /// <param name="FileKeepDay"></param>
        /// <returns></returns>
        public int Delete(int FileKeepDay)
        {
            // A keep-day count of zero or less means files are kept forever; nothing is touched
            // and 0 is returned.
            if (FileKeepDay <= 0) return 0;

            int iDelCount = 0;
            try
            {
                if (Directory.Exists(DirectoryPath))
                {
                    // GetFiles lists only top-level files, so the contents of LogBK are not
                    // visited here; DeleteBackup covers them.
                    string[] sFiles = Directory.GetFiles(DirectoryPath);
                    for (int i = 0; i < sFiles.Length; i++)
                    {
                        // Each per-file call catches its own errors, so one file that cannot be
                        // deleted does not stop the loop; the outer catch only covers a failed
                        // listing and keeps the count reached so far.
                        if (Delete(sFiles[i], FileKeepDay))
                        {
                            iDelCount++;
                        }
                    }
                }
            }
            catch
            {
            }
            return iDelCount;
        }

        /// <summary>刪除 Log 檔案</summary>
        /// <param name="FilePath"></param>
        /// <param name="FileKeepDay"></param>
        /// <returns></returns>
        public bool Delete(string FilePath, int FileKeepDay)
        {
            if (FileKeepDay <= 0) return false;

            try
            {
                if (File.Exists(FilePath))
                {
                    if (CheckFileExtension(FilePath))
                    {
                        DateTime LastWriteDT = File.GetLastWriteTime(FilePath);
                        // Age uses the last write time and whole days, so with FileKeepDay 7 a
                        // file last written 6 days 23 hours ago is kept.
                        TimeSpan TSpan = DateTime.Now.Subtract(LastWriteDT);
                        if(TSpan.Days >= FileKeepDay)
                        {
                            File.Delete(FilePath);
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure is written into LogError.log in this same folder, where a later sweep
                // can prune it like any other log.
                WriteLog(Mode.LogMode.ERROR, "LogError", e.ToString());
            }
            return false;
        }
        #endregion

        #region 備份日誌 Log_BK
        /// <summary>Log檔案上限大小 MB</summary>
        public int MaxSize { get; set; }

        /// <summary>備份日誌</summary>
        /// <param name="FilePath">檔案路徑</param>
        /// <returns>備份成功</returns>
        public bool Backup(string FilePath)
        {
            return Backup(FilePath, MaxSize);
        }
        /// <summary>備份日誌 目錄中所有的 Log File</summary>
        /// <returns></returns>
        public int Backup()
        {
            return Backup(MaxSize);
        }
        /// <summary>備份日誌 目錄中所有的 Log File</summary>
        /// <param name="MaxSize"></param>
        /// <returns></returns>
        public int Backup(int MaxSize)
        {
            // A limit of zero or less turns size-based rotation off, and the method returns 0.
            if (MaxSize <= 0) return 0;

            int iBackupCount = 0;
            try
            {
                if (Directory.Exists(DirectoryPath))
                {
                    string[] sFiles = Directory.GetFiles(DirectoryPath);
                    for (int i = 0; i < sFiles.Length; i++)
                    {
                        if (Backup(sFiles[i], MaxSize))
                        {
                            iBackupCount++;
                        }
                    }
                }
            }
            catch
            {
            }
            return iBackupCount;
        }

        /// <summary>備份日誌</summary>
        /// <param name="FilePath">檔案路徑</param>
        /// <param name="MaxSize">備份日誌MB上限</param>
        /// <returns>備份成功</returns>
        public bool Backup(string FilePath, int MaxSize)
        {
            // Declared outside the try block so that the cleanup after it can see whether a
            // FileInfo was created.
            FileInfo __FI = null;

            if (MaxSize <= 0) return false;

            try
            {
                if (File.Exists(FilePath))
                {
                    if (CheckFileExtension(FilePath))
                    {
                        __FI = new FileInfo(FilePath);

                        #region 轉換成 MB 單位大小
                        // Converts megabytes to bytes, e.g. 5 becomes 5242880.
                        long MaxBytes = (long)MaxSize * 1024 * 1024;
                        #endregion

                        #region 檔案大於限制switch備份資料夾
                        // The comparison is inclusive: with MaxSize 5, a file of exactly 5242880
                        // bytes is moved.
                        if (__FI.Length >= MaxBytes)
                        {
                            try
                            {
                                if (!Directory.Exists(BackupDirectoryPath))
                                {
                                    Directory.CreateDirectory(BackupDirectoryPath);
                                }

                                #region 有檔案家尋找未使用的
                                string __BackupFile = "";

                                int __num = 1;
                                // Finds the first free numbered name, e.g. App_20240101.log
                                // becomes App_20240101_1.log, then _2.log.
                                while (true)
                                {
                                    __BackupFile = string.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(__FI.Name), __num.ToString(), __FI.Extension);
                                    __BackupFile = Path.Combine(BackupDirectoryPath, __BackupFile);

                                    if (!File.Exists(__BackupFile))
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        __num += 1;
                                    }
                                }
                                #endregion

                                // Moving the live file away leaves no file at the original path;
                                // the next WriteLog then creates a new, empty one there.
                                File.Move(FilePath, __BackupFile);

                                // This is the only path that returns true, so callers count only
                                // files that were actually moved.
                                return true;
                            }
                            catch
                            {
                                // If creating LogBK or moving the file fails, the original log is
                                // deleted and the method still returns false; an exception from
                                // this delete reaches the outer catch.
                                File.Delete(FilePath);
                            }
                        }
                        #endregion
                    }
                }
            }
            catch (Exception e)
            {
                // This writes through WriteLog, which backs up LogError.log in turn; a failure
                // there is not logged into LogError.log itself, which would recurse without end.
                if (Path.GetFileNameWithoutExtension(FilePath) != "LogError")
                {
                    WriteLog(Mode.LogMode.ERROR, "LogError", "[Backup][" + e.ToString() + "]");
                }
            }

            // Reached when no move happened. If the file existed with an accepted extension, the
            // reference is dropped and a full garbage collection runs, waiting for pending
            // finalizers.
            if (__FI != null)
            {
                __FI = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return false;
        }
        #endregion

        #region 刪除備份日誌 Log_BK
        /// <summary>刪除Log備份檔案，依FileKeepDay判斷</summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        public bool DeleteBackup(string FilePath)
        {
            return DeleteBackup(FilePath, FileKeepDay);
        }
        /// <summary>刪除備份目錄中所有的 Log File</summary>
        /// <returns></returns>
        public int DeleteBackup()
        {
            return DeleteBackup(FileKeepDay);
        }
        /// <summary>刪除備份目錄中所有的 Log File</summary>
        /// <param name="FileKeepDay"></param>
        /// <returns></returns>
        public int DeleteBackup(int FileKeepDay)
        {
            if (FileKeepDay <= 0) return 0;

            int iDelCount = 0;
            try
            {
                // Works like Delete(int), but on the LogBK folder, so it returns 0 when that
                // folder has never been created.
                if (Directory.Exists(BackupDirectoryPath))
                {
                    string[] sFiles = Directory.GetFiles(BackupDirectoryPath);
                    for (int i = 0; i < sFiles.Length; i++)
                    {
                        if (DeleteBackup(sFiles[i], FileKeepDay))
                        {
                            iDelCount++;
                        }
                    }
                }
            }
            catch
            {
            }
            return iDelCount;
        }

        /// <summary>刪除 Log 備份檔案</summary>
        /// <param name="FilePath"></param>
        /// <param name="FileKeepDay"></param>
        /// <returns></returns>
        public bool DeleteBackup(string FilePath, int FileKeepDay)
        {
            if (FileKeepDay <= 0) return false;

            try
            {
                if (File.Exists(FilePath))
                {
                    if (CheckFileExtension(FilePath))
                    {
                        // Unlike Delete, which goes by last write time, age here is counted from
                        // the file's creation time, again in whole days.
                        DateTime CreateDT = File.GetCreationTime(FilePath);
                        TimeSpan TSpan = DateTime.Now.Subtract(CreateDT);
                        if (TSpan.Days >= FileKeepDay)
                        {
                            File.Delete(FilePath);
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(Mode.LogMode.ERROR, "LogError", e.ToString());
            }
            return false;
        }
        #endregion


        #region 寫入標準Log
        /// <summary>
        /// 寫入 Log
        /// <para>FileName_Yyyymmdd.log</para>
        /// </summary>
        /// <param name="MessageType"></param>
        /// <param name="Message"></param>
        public void WriteLog(Mode.LogMode MessageType, string Message)
        {
            // Writes to FileName, an underscore and the current day as yyyyMMdd, for example App_
            // followed by eight digits, then .log.
            WriteLog(MessageType, null, Message, "yyyyMMdd", true);
        }
        /// <summary>
        /// 寫入 Log
        /// <para>AfterFileName.log</para>
        /// </summary>
        /// <param name="MessageType"></param>
        /// <param name="AfterFileName"></param>
        /// <param name="Message"></param>
        public void WriteLog(Mode.LogMode MessageType, string AfterFileName, string Message)
        {
            // Passes no date format, so the name is AfterFileName.log; if AfterFileName is empty,
            // the name is just FileName.log.
            WriteLog(MessageType, AfterFileName, Message, null, true);
        }
        /// <summary>
        /// 寫入 Log
        /// <para>依據 AfterFileName、DateTimeFormat、FileName 排列組合輸出檔案名稱</para>
        /// <code>
        /// (1)AfterFileName: AfterFileName.log
        /// (2)FileName+DateTimeFormat: FileName_Yyyymmdd.log
        /// (3)defalut: [DateTimeFormat="" or null] -> FileName.log
        /// </code>
        /// </summary>
        /// <param name="MessageType"></param>
        /// <param name="AfterFileName"></param>
        /// <param name="Message"></param>
        /// <param name="DateTimeFormat"></param>
        /// <param name="Append"></param>
        public void WriteLog(Mode.LogMode MessageType, string AfterFileName, string Message, string DateTimeFormat, bool Append)
        {
            // The tag is padded to five characters so that columns line up; a value outside the
            // enum keeps the INFO tag.
            string sMSGType = "INFO ";
            switch (MessageType)
            {
                case Mode.LogMode.INFO: sMSGType = "INFO "; break;
                case Mode.LogMode.DEBUG: sMSGType = "DEBUG"; break;
                case Mode.LogMode.ERROR: sMSGType = "ERROR"; break;
            }

            #region 模式 Level
            // Level 1 writes everything, Level 2 drops INFO and keeps DEBUG and ERROR, and Level 3
            // keeps only ERROR.
            if (Level > 1)
            {
                if (Level == 2 && MessageType == Mode.LogMode.INFO)
                {
                    return;
                }

                if (Level == 3 && MessageType != Mode.LogMode.ERROR)
                {
                    return;
                }
            }
            #endregion

            #region 檔案路徑不為空
            if (DirectoryPath == null || DirectoryPath.Length == 0)
            {
                return;
            }
            #endregion

            #region 目錄路徑不存在，新增
            if (!Directory.Exists(DirectoryPath))
            {
                Directory.CreateDirectory(DirectoryPath);
            }
            #endregion

            try
            {
                #region 檔名設置
                /*
                 * (1)AfterFileName: AfterFileName
                 * (2)FileName_Date: FileName_Yyyymmdd
                 * (3)defalut: [date=""] -> FileName
                 */

                string DateYMD = (DateTimeFormat != null && DateTimeFormat.Length > 0) ? "_" + DateTime.Now.ToString(DateTimeFormat) : string.Empty;
                // A non-empty AfterFileName takes priority and drops both FileName and the date;
                // with both names empty and no format, the file is named only .log.
                string TmpFileName = (AfterFileName == null || AfterFileName.Length == 0) ? FileName + DateYMD : AfterFileName;

                string LogFilePath = Path.Combine(DirectoryPath, string.Format("{0}.log", TmpFileName));
                if (!File.Exists(LogFilePath))
                {
                    File.WriteAllText(LogFilePath, string.Empty, Encoding.UTF8);
                }
                #endregion

                StreamWriter tmpToFile;
                // With Append false, the file is overwritten and holds only this one line.
                tmpToFile = new StreamWriter(LogFilePath, Append, System.Text.Encoding.UTF8);
                try
                {
                    // The line is the local time to the millisecond, the bracketed tag, three
                    // spaces and the message.
                    tmpToFile.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff") + " [" + sMSGType + "]   " + Message);
                    tmpToFile.Flush();
                }
                finally
                {
                    #region 確定檔案被關閉
                    if (tmpToFile != null)
                    {
                        // Disposed in finally, so the file handle is released even if the write
                        // throws; the outer catch then drops the error.
                        tmpToFile.Dispose();
                    }
                    #endregion
                }

                #region 執行備份
                // Rotation runs after the line is written, so a file can pass MaxSize by its last
                // line before it is moved. Free-form files from WriteFree are not checked here.
                Backup(LogFilePath, MaxSize);
                #endregion
            }
            catch { ;}
        }
        #endregion

        #region 寫入自定格式
        /// <summary>寫入無規範日誌</summary>
        /// <param name="AfterFileName"></param>
        /// <param name="AfterExtension"></param>
        /// <param name="SAL"></param>
        /// <returns></returns>
        public FileInfo WriteFree(string AfterFileName, string AfterExtension, ArrayList SAL)
        {
            // Passes Append as true, so the items are added to the end of any existing file.
            return WriteFree(AfterFileName, AfterExtension, true, SAL);
        }
        /// <summary>寫入無規範日誌</summary>
        /// <param name="AfterFileName"></param>
        /// <param name="AfterExtension"></param>
        /// <param name="Append"></param>
        /// <param name="SAL"></param>
        /// <returns></returns>
        public FileInfo WriteFree(string AfterFileName, string AfterExtension, bool Append, ArrayList SAL)
        {
            string Free = string.Empty;
            for (int i = 0; i < SAL.Count; i++)
            {
                // Items are joined with CRLF through ToString. A null item throws here, before any
                // file is opened, and nothing catches it. An empty list writes a single empty
                // line.
                Free = Free.Length == 0 ? SAL[i].ToString() : Free + "\r\n" + SAL[i].ToString();
            }
            return Write(AfterFileName, AfterExtension, Append,
                Free);
        }

        private FileInfo Write(string AfterFileName, string AfterExtension, bool Append, string FreeString)
        {
            if (DirectoryPath == null || DirectoryPath.Length == 0)
            {
                return null;
            }

            if (!Directory.Exists(DirectoryPath))
            {
                Directory.CreateDirectory(DirectoryPath);
            }
            FileInfo OutFile = null;
            // Builds DirectoryPath\AfterFileName.AfterExtension; for example "Report" and "csv"
            // give ...\Report.csv, and an empty extension leaves a trailing dot.
            string FilePath = RegroupLogPath(DirectoryPath, AfterFileName + "." + AfterExtension, true);

            #region 檔案設置
            try
            {
                if (!File.Exists(FilePath))
                {
                    File.WriteAllText(FilePath, string.Empty, Encoding.UTF8);
                }

                #region 寫入
                using (System.IO.StreamWriter outFile = new System.IO.StreamWriter(FilePath, Append, System.Text.Encoding.UTF8))
                {
                    outFile.WriteLine(FreeString);
                    outFile.Flush();
                }
                #endregion

                // Built only after the write succeeds; if any step throws, the catch leaves
                // OutFile null, and null is what the caller receives.
                OutFile = new FileInfo(FilePath);
            }
            catch
            {
                ;
            }
            #endregion
            return OutFile;
        }
        #endregion
        #endregion
    }
    #endregion
}
