namespace Log
{
    #region LogMode
    /// <summary>
    /// Values start at 1 so that they line up with the Level scale: 1 info, 2 debug, 3 error.
    /// </summary>
    public class Mode
    {
        public enum LogMode
        {
            /// <summary>一般 LOG 紀錄事件</summary>
            INFO = 1,
            /// <summary>Debug 模式</summary>
            DEBUG,
            /// <summary>發生錯誤時紀錄事件</summary>
            ERROR
        }
    }
    #endregion
}
