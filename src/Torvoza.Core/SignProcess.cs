namespace Torvoza.Core
{
    /// <summary>
    /// 进程内的标记
    /// </summary>
    public static class SignProcess
    {
        /// <summary>
        /// 报表是否已取得最大尺码数
        /// </summary>
        public static bool IsReportSelectedMaxSize { get; set; }
    }
}
