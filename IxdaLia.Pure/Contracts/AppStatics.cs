using System;

namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 应用静态信息
    /// </summary>
    public static class AppStatics
    {
        /// <summary>
        /// 程序所在目录
        /// </summary>
        public static string ExeDirectory => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// 换行符
        /// </summary>
        public static string NewLineChars => Environment.NewLine;

        /// <summary>
        /// 桌面目录
        /// </summary>
        public static string DeskTopDir => Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
    }
}
