/*
 * Desktop variant of the logger: both constructors point the log folder at a Log folder beside the
 * executable and keep a non-blank file name; the second constructor also removes old logs at once.
 */
using System.IO;
using System.Windows.Forms;

namespace Log
{
    #region WindowLog
    public class WindowLog : ILog
    {
        #region 初始化
        /// <summary>(DirectoryPath)預設 Application.StartupPath/Log</summary>
        public WindowLog(string FileName)
        {
            _DirectoryPath = Path.Combine(Application.StartupPath, "Log");

            if (FileName != null && FileName.Trim().Length > 0)
            {
                this.FileName = FileName.Trim();
            }
        }

        /// <summary>(DirectoryPath)預設 Application.StartupPath/Log、刪除早期的檔案，依FileKeepDay</summary>
        public WindowLog(string FileName, int FileKeepDay)
        {
            _DirectoryPath = Path.Combine(Application.StartupPath, "Log");

            if (FileName != null && FileName.Trim().Length > 0)
            {
                this.FileName = FileName.Trim();
            }

            // The keep-day value is used once and not stored, so later calls to Delete() do
            // nothing.
            Delete(FileKeepDay);
        }
        #endregion
    }
    #endregion
}
