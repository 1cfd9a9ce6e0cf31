/*
 * Extracts a ZIP archive into a directory by preparing the destination folder and then handing the
 * work to ZipFile.ExtractToDirectory.
 */
using IxdaLia.Pure.Extensions;
using System.IO.Compression;

namespace OpenClawInstaller.Helpers
{
    /// <summary>
    /// 压缩包操作
    /// </summary>
    internal static class ZipHelper
    {
        /// <summary>
        /// 解压到目录，支持超过260个字符的路径（.NET在Windows上会为长路径自动加上\\?\前缀）
        /// </summary>
        /// <param name="zipFilePath">压缩包路径</param>
        /// <param name="destinationDir">解压目录</param>
        /// <param name="overwrite">是否覆盖已有的文件</param>
        public static void ExtractZipWithLongPathSupport(string zipFilePath, string destinationDir, bool overwrite)
        {
            destinationDir.TryCreateDir();
            // With overwrite false, an entry whose file already exists raises an IOException; with
            // overwrite true, that file is replaced.
            ZipFile.ExtractToDirectory(zipFilePath, destinationDir, overwrite);
        }
    }
}
