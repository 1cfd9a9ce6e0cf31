/*
 * Works on path strings and DirectoryInfo objects: checks path shape, tests whether one directory
 * lies inside another, builds year/month/day folder trees, deletes by condition, copies directory
 * content and lists entries. The copy methods first reject a destination that equals or lies
 * inside the source, using IsSubDirectoryOf. They then create the destination with TryCreateDir
 * and let CopyDirContentTo recurse through subdirectories. Failed checks are reported through
 * AppUtils assertion calls. Several Is… helpers throw from the File and Directory APIs when the
 * path is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxdaLia.Pure.Utils;

namespace IxdaLia.Pure.Extensions
{
    public static class FileExtensions
    {
        /// <summary>
        /// Throws through AssertDataValidation when IsValidPath rejects the path, and only then
        /// tests the optional predicate, so a custom rule only runs on a structurally accepted
        /// path.
        /// </summary>
        public static void CheckPathValid(this string path, Predicate<string> predicate = null)
        {
            AppUtils.AssertDataValidation(path.IsValidPath(), $"路径{path}无效");

            if (predicate is not null)
            {
                AppUtils.AssertDataValidation(predicate(path), $"路径【{path}】不符合要求");
            }
        }

        public static bool IsValidPath(this string path)
        {
            if (path.IsNullOrBlank()) return false; // 文件不能为空

            // Surrounding spaces and quotes are removed only for the checks below, so the length
            // limit counts the trimmed text.
            path = path.Trim().Trim('"', '\'');

            if (path.Length > 260) return false; // windows 路径公用的最大长度为 260
            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0) return false; // 文件不能包含操作系统非法字符

            // 特殊的 Windows 盘符根目录
            if (path.Length == 2 && path[1] == ':' && char.IsLetter(path[0])) return true;

            // 网络路径验证
            if (path.StartsWith("\\\\"))
            {
                // A network path needs a server segment followed by more text. \\srv\share finds a
                // separator at index 5 and none later, and passes because its length 11 exceeds 6.
                // \\srv and \\srv\ fail. \\srv\share\ also fails, because its next separator is
                // the last character.
                var index = path.IndexOf('\\', 2);
                if (index < 0 || index == path.Length - 1) return false;
                var nextIndex = path.IndexOf('\\', index + 1);
                if (nextIndex < 0) return path.Length > index + 1;
                return nextIndex < path.Length - 1;
            }

            // 不能是纯目录名（必须包含路径分隔符）
            var isEffective = path.IndexOf(Path.DirectorySeparatorChar) >= 0
                              || path.IndexOf(Path.AltDirectorySeparatorChar) >= 0;

            // 普通磁盘路径验证
            if (path.Length >= 3 && char.IsLetter(path[0]) && path[1] == ':' &&
                (path[2] == Path.DirectorySeparatorChar || path[2] == Path.AltDirectorySeparatorChar))
            {
                return isEffective;
            }

            // Whether or not the path starts with a drive letter, it passes only if it contains a
            // separator, so relative paths pass too: "logs/app" and C:\data are accepted, while a
            // bare "logs" is rejected.
            return isEffective;
        }

        /// <summary>
        /// Enumeration is lazy and stops at the first entry. A missing directory throws from
        /// EnumerateFileSystemEntries rather than counting as empty.
        /// </summary>
        public static bool IsDirectoryEmpty(this string path) => !Directory.EnumerateFileSystemEntries(path).Any();

        public static bool IsDirectoryExists(this string dirPath) => Directory.Exists(dirPath);
        /// <summary>
        /// Reads attributes from disk, so the path must exist; File.GetAttributes throws for a
        /// missing one.
        /// </summary>
        public static bool IsRequiredDirectory(this string dirPath) =>
            (File.GetAttributes(dirPath) & FileAttributes.Directory) == FileAttributes.Directory;

        public static bool IsFileExists(this string filePath) => File.Exists(filePath);

        /// <summary>
        /// Strips every trailing slash and backslash, so C:\a\\ becomes C:\a and the root C:\
        /// becomes C:. This keeps the string comparisons in IsSubDirectoryOf consistent.
        /// </summary>
        public static string TrimDirectoryEnd(this string dirPath) => dirPath.TrimEnd('\\', '/');

        /// <summary>
        /// 判断子目录是否是指定父目录的子目录
        /// </summary>
        /// <param name="childDirectoryPath">子目录路径</param>
        /// <param name="parentDirectoryPath">父目录路径</param>
        /// <returns></returns>
        public static bool IsSubDirectoryOf(this string childDirectoryPath, string parentDirectoryPath)
        {
            AppUtils.AssertNotNull(parentDirectoryPath, nameof(parentDirectoryPath));
            AppUtils.AssertNotNull(childDirectoryPath, nameof(childDirectoryPath));

            // Both paths are made absolute first, so relative forms and ".." segments compare by
            // location. An existing file then stands for its containing directory.
            parentDirectoryPath = Path.GetFullPath(parentDirectoryPath);
            childDirectoryPath = Path.GetFullPath(childDirectoryPath);

            // 判断子目录是否是指定父目录的子目录
            if (childDirectoryPath.IsFileExists()) childDirectoryPath = childDirectoryPath.GetParentPath();
            else childDirectoryPath = childDirectoryPath.TrimDirectoryEnd();

            if (parentDirectoryPath.IsFileExists()) parentDirectoryPath = parentDirectoryPath.GetParentPath();
            else parentDirectoryPath = parentDirectoryPath.TrimDirectoryEnd();

            return new DirectoryInfo(childDirectoryPath).IsSubDirectoryOf(new DirectoryInfo(parentDirectoryPath));
        }

        /// <summary>
        /// 判断子目录是否是指定父目录的子目录
        /// </summary>
        public static bool IsSubDirectoryOf(this DirectoryInfo childDirectory, DirectoryInfo parentDirectory,
            int remainingDepth = 32)
        {
            // Each call climbs one parent, and the walk gives up after remainingDepth levels (32
            // by default), answering false for deeper nesting.
            if (remainingDepth <= 0) return false;

            parentDirectory.AssertNotNull(nameof(parentDirectory));
            childDirectory.AssertNotNull(nameof(childDirectory));

            var parentPath = parentDirectory.FullName.TrimDirectoryEnd();
            var childPath = childDirectory.FullName.TrimDirectoryEnd();
            if (childPath.EqualsIgnoreCase(parentPath)) return true; // 目录相同

            // Otherwise the walk climbs. For child C:\a\b\c and parent C:\a, c and b fail the
            // comparison and a matches on the third call, giving true. Reaching a root with no
            // Parent ends at false.
            var parent = childDirectory.Parent;
            if (parent is null) return false;

            // A parent marked as a reparse point is replaced by a new DirectoryInfo built from its
            // normalized full path before the walk continues.
            if (parent.Attributes.HasFlag(FileAttributes.ReparsePoint))
            {
                var linkTargetPath = Path.GetFullPath(parent.FullName);
                parent = new DirectoryInfo(linkTargetPath);
            }

            return parent.IsSubDirectoryOf(parentDirectory, remainingDepth - 1); // 子级目录包含父级目录
        }

        public static void CheckFileExists(this string file)
            => AppUtils.AssertDataValidation(file.IsFileExists(), $"文件{file}不存在");

        /// <summary>
        /// 尝试创建一个指定目录中今日这一天当前年月日的子级目录
        /// </summary>
        /// <param name="directory">父级目录</param>
        public static string TryCreateTodayDir(this string directory) => directory.TryCreateSomeDayDir(DateTime.Now);

        /// <summary>
        /// 尝试创建一个在指定目录中的新的某年的目录
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static string TryCreateSomeYearDir(this string directory, DateTime dateTime) =>
            TryCreateDir(Path.Combine(directory, dateTime.Year.ToString()));

        /// <summary>
        /// 尝试创建一个在指定目录中的新的某年的某月的目录
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static string TryCreateSomeMonthDir(this string directory, DateTime dateTime) =>
            TryCreateDir(Path.Combine(directory, dateTime.Year.ToString(), dateTime.Month.ToString()));

        /// <summary>
        /// 尝试创建一个指定目录中指定日期年月日的子级目录
        /// </summary>
        /// <param name="directory">父级目录</param>
        /// <param name="dateTime">日期</param>
        public static string TryCreateSomeDayDir(this string directory, DateTime dateTime) =>
            TryCreateDir(Path.Combine(directory, dateTime.Year.ToString(), dateTime.Month.ToString(),
                                                dateTime.Day.ToString()));

        /// <summary>
        /// 递归的创建目录。
        /// 当文件不存在的时候自动去递归的创建父级不存在的目录 如 P/F 如果 P 不存在则先创建 P，否则才创建 F
        /// </summary>
        public static string TryCreateDir(this string directory)
        {
            // Creation requires a path that IsValidPath accepts, so a bare name without any
            // separator throws here.
            directory.CheckPathValid();

            if (!directory.IsDirectoryExists())
            {
                // Ensures the parent chain first, recursing upward until an existing ancestor is
                // found, then creates this level. The path is returned as given, not made
                // absolute.
                var parent = directory.GetFullPath().GetParentPath();
                if (!parent.IsDirectoryExists())
                {
                    parent.TryCreateDir();
                }

                Directory.CreateDirectory(directory);
            }

            return directory;
        }

        public static string GetFullPath(this string path) => Path.GetFullPath(path);

        /// <summary>
        /// 将路径转换为父目录路径
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetParentPath(this string path) => Path.GetDirectoryName(path);

        /// <summary>
        /// 获取当前目录名称，若为文件则获取其所在目录名称
        /// </summary>
        public static string GetCurrentDirName(this string path) =>
            path.IsRequiredDirectory() ? new DirectoryInfo(path).Name : path.GetParentName();

        /// <summary>
        /// 获取父路径的目录名称
        /// </summary>
        public static string GetParentName(this string path) => Directory.GetParent(path).Name;

        public static string GetFileName(this string filePath) => Path.GetFileName(filePath);
        public static string GetFileNameWithoutExtension(this string filePath) => Path.GetFileNameWithoutExtension(filePath);

        public static bool HasExtension(this string filePath) => Path.HasExtension(filePath);

        /// <summary>
        /// 获取带点的文件扩展名
        /// </summary>
        public static string GetExtension(this string filePath) => Path.GetExtension(filePath);

        /// <summary>
        /// 获取文件类型
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetFileType(this string filePath)
        {
            var ext = filePath.GetExtension();
            // Drops the leading dot, so "a.tar.gz" gives "gz"; no extension gives an empty string.
            return ext.IsNullOrBlank() ? string.Empty : ext.Substring(1);
        }

        /// <summary>
        /// 获取盘符
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetPathRoot(this string filePath) => Path.GetPathRoot(filePath);

        /// <summary>
        /// 如果文件存在（或满足删除条件）则删除文件并返回 true，否则返回 false.
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="predicate">删除条件，不指定则文件存在时删除文件</param>
        public static bool DeleteFileIfExistOr(this string filePath, Predicate<string> predicate = null)
        {
            filePath.CheckPathValid();
            
            // A supplied predicate replaces the existence test, so deletion depends only on it.
            predicate ??= IsFileExists;
            if (predicate(filePath))
            {
                File.Delete(filePath);
                return true;
            }

            return false;

        }

        /// <summary>
        /// 如果目录为空（或满足删除条件）则删除目录并返回 true，否则返回 false
        /// </summary>
        /// <param name="dir">目录路径</param>
        /// <param name="predicate">删除条件，不指定则目录为空时删除子目录</param>
        public static bool DeleteDirIfEmptyOr(this string dir, Predicate<string> predicate = null)
        {
            // By default only an empty directory is removed, and IsDirectoryEmpty throws if dir is
            // missing. With a custom predicate, the recursive delete removes a non-empty directory
            // and everything in it.
            predicate ??= IsDirectoryEmpty;

            if (predicate(dir))
            {
                DeleteDirectory(dir);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 递归的删除目录下的所有内容
        /// </summary>
        /// <param name="dir">目录</param>
        public static void DeleteDirectory(this string dir) => Directory.Delete(dir, recursive: true);

        /// <summary>
        /// 复制一天的日志目录下的内容到指定的目录下
        /// </summary>
        public static bool CopyDayLogTo(this string srcBaseDir, string destBaseDir, DateTime dateTime)
        {
            // IsSubDirectoryOf also returns true for the same directory, so a destination equal to
            // the source is rejected along with any path inside it.
            AppUtils.AssertOperationValidation(
                !destBaseDir.IsNullOrBlank() &&
                !destBaseDir.IsSubDirectoryOf(srcBaseDir),
                "目标目录不能为空并且目标目录不允许是源目录的子目录");

            // The day folder is the source joined with Year, Month and Day as unpadded numbers, so
            // month 3 day 5 ends in \3\5. It is created if missing, so a day without logs copies
            // nothing and still returns true.
            var dayDir = srcBaseDir.TryCreateSomeDayDir(dateTime);
            return dayDir.CopyDirContentTo(destBaseDir);
        }

        /// <summary>
        /// 复制源目录到目标目录内
        /// </summary>
        /// <param name="srcDir">源目录</param>
        /// <param name="destDir">目标目录</param>
        /// <returns></returns>
        public static bool CopyDirTo(this string srcDir, string destDir)
        {
            AppUtils.AssertOperationValidation(
                !destDir.IsNullOrBlank() &&
                !destDir.IsSubDirectoryOf(srcDir),
                "目标目录不能为空并且目标目录不允许是源目录的子目录");

            // The source keeps its own name under the destination, so copying D:\data\logs to
            // E:\bak fills E:\bak\logs. GetCurrentDirName reads the source's attributes, so a
            // missing source throws here.
            var destFullDir = Path.Combine(destDir, srcDir.GetCurrentDirName());
            return srcDir.CopyDirContentTo(destFullDir);
        }

        /// <summary>
        /// 复制源目录下的内容文件到目标目录内
        /// </summary>
        /// <param name="srcDir">源目录</param>
        /// <param name="destDir">目标目录</param>
        /// <returns></returns>
        public static bool CopyDirContentTo(this string srcDir, string destDir)
        {
            // A missing source returns false before the destination is checked or created.
            if (!srcDir.IsDirectoryExists()) return false;

            AppUtils.AssertOperationValidation(
                !destDir.IsNullOrBlank() &&
                !destDir.IsSubDirectoryOf(srcDir),
                "目标目录不能为空并且目标目录不允许是源目录的子目录");

            destDir.TryCreateDir();

            // 依次复制非目录文件
            var contents = srcDir.GetContents(recursive: false);
            // Only the top level is listed, because each subdirectory is handled by its own
            // recursive call, which repeats the guard and creates its own destination.
            foreach (var content in contents)
            {
                if (!content.IsRequiredDirectory())
                {
                    // Files land directly under destDir by name, overwriting any existing file of
                    // the same name.
                    File.Copy(content, Path.Combine(destDir, content.GetFileName()), true);
                    continue;
                }

                var destFullDir = Path.Combine(destDir, content.GetCurrentDirName());
                content.CopyDirContentTo(destFullDir); // 依次复制子目录
            }

            // The recursive results are not checked, so true means the top-level source existed.
            return true;
        }

        /// <summary>
        /// 获取目录下的所有文件目录
        /// </summary>
        /// <param name="directoryPath">父目录路径</param>
        /// <param name="recursive">是否递归的查找</param>
        /// <param name="predicate">文件和文件夹过滤器</param>
        public static IEnumerable<string> GetContents(this string directoryPath, bool recursive = true, Predicate<string> predicate = null)
        {
            AppUtils.AssertDataValidation(directoryPath.IsDirectoryExists(), "目录不存在");

            // The listing is read in full and holds full paths built from directoryPath. The
            // predicate filter runs lazily as the result is enumerated.
            var contents = Directory.GetFileSystemEntries(directoryPath, "*", recursive
                                                                                  ? SearchOption.AllDirectories
                                                                                  : SearchOption.TopDirectoryOnly);
            predicate ??= _ => true;
            return contents.Where(predicate.Invoke);
        }

        /// <summary>
        /// 获取目录下的所有文件
        /// </summary>
        /// <param name="directoryPath">父目录路径</param>
        /// <param name="recursive">是否递归的查找</param>
        /// <param name="predicate">文件过滤器</param>
        public static IEnumerable<string> GetFiles(this string directoryPath, bool recursive = true, Predicate<string> predicate = null)
        {
            AppUtils.AssertDataValidation(directoryPath.IsDirectoryExists(), "目录不存在");

            // Same as GetContents but lists files only, so directories never reach the predicate.
            var contents = Directory.GetFiles(directoryPath, "*", recursive
                                                                      ? SearchOption.AllDirectories
                                                                      : SearchOption.TopDirectoryOnly);
            predicate ??= _ => true;
            return contents.Where(predicate.Invoke);
        }
    }
}
