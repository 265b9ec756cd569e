/*
 * Web variant of the logger: both constructors point the log folder at an Export folder under the
 * site root taken from the current HTTP request and keep a non-blank file name; the second
 * constructor also removes old logs at once.
 */
using System.IO;
using System.Web;

namespace Log
{
    #region WebLog
    /// <summary>WEB 日誌</summary>
    public class WebLog:ILog
    {
        #region 初始化
        /// <summary>(DirectoryPath)預設 網站根目錄/Export</summary>
        public WebLog(string FileName)
        {
            // HttpContext.Current is null outside a request, so building this object there throws.
            _DirectoryPath = Path.Combine(HttpContext.Current.Server.MapPath("~"), "Export");

            if (FileName != null && FileName.Trim().Length > 0)
            {
                this.FileName = FileName.Trim();
            }
        }

        /// <summary>(DirectoryPath)預設 網站根目錄/Export、刪除早期的檔案，依FileKeepDay</summary>
        public WebLog(string FileName, int FileKeepDay)
        {
            _DirectoryPath = Path.Combine(HttpContext.Current.Server.MapPath("~"), "Export");

            if (FileName != null && FileName.Trim().Length > 0)
            {
                this.FileName = FileName.Trim();
            }

            // The keep-day argument is used once and not stored, so FileKeepDay stays 0.
            Delete(FileKeepDay);
        }
        #endregion
    }
    #endregion
}
