/*
 * A StreamWriter opened on the log file for an entry's logger name, level and date. GetLogFilePath
 * builds the path baseDir/logName/yyyyMMdd/logName_Level.log and creates the folder before the
 * base constructor opens the file.
 */
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Contracts.Log;
using IxdaLia.Pure.Extensions;
using System.IO;
using System.Text;

namespace IxdaLia.Pure.Utils.Logs
{
    internal class FileWriter : StreamWriter, IFlushWriter
    {
        /// <summary>
        /// With append set to true, writes add to an existing file for the same day and level
        /// instead of replacing it. A null encoding becomes UTF-8.
        /// </summary>
        public FileWriter(string logName, LogEntry entry,
                     string? baseDir = null, bool append = true,
                     Encoding? encoding = null)
            : base(GetLogFilePath(logName, entry, baseDir), append, encoding ?? Encoding.UTF8)
        { }

        private static string GetLogFilePath(string logName, LogEntry entry, string? baseDir)
        {
            AppUtils.AssertArgumentNotNull(logName, nameof(logName));
            // When baseDir does not pass IsValidPath, AppStatics.ExeDirectory is used directly,
            // with no Logs subfolder.
            string workDir = (baseDir.IsValidPath() ? baseDir : AppStatics.ExeDirectory)!;
            string specDir = Path.Combine(workDir, logName, entry.Time.ToString("yyyyMMdd"));
            specDir.TryCreateDir();
            return Path.Combine(specDir, $"{logName}_{entry.Level}.log");
        }
    }
}
