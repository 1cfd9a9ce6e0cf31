using IxdaLia.Pure.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace IxdaLia.Pure.Utils.Files;

/// <summary>
/// Both methods replace an existing destination file. Entries are stored relative to the source
/// directory, without the directory itself.
/// </summary>
public static class ZipHelper
{
    /// <summary>
    /// 将指定的目录及其所有文件夹创建为 ZIP 压缩文件。
    /// </summary>
    /// <param name="sourceDirectory">需要压缩的源目录路径。</param>
    /// <param name="destinationZipFilePath">生成的 ZIP 文件的目标路径。</param>
    /// <exception cref="DirectoryNotFoundException">如果源目录不存在。</exception>
    public static void CreateZipFromDirectory(string sourceDirectory, string destinationZipFilePath)
    {
        AppUtils.Assert(sourceDirectory.IsDirectoryExists(), new DirectoryNotFoundException($"源目录不存在: {sourceDirectory}"));

        // 确保目标目录存在
        string? destinationDir = Path.GetDirectoryName(destinationZipFilePath);
        destinationDir.TryCreateDir();
        // ZipFile.CreateFromDirectory throws if the destination file exists, so any old file is
        // cleared first.
        destinationZipFilePath.DeleteFileIfExistOr();

        // 创建 ZIP 文件
        ZipFile.CreateFromDirectory(sourceDirectory, destinationZipFilePath, CompressionLevel.Optimal, includeBaseDirectory: false);
    }

    public static async Task CreateZipWithProgressAsync(string sourceDirectory, string destinationZipFilePath, IProgress<double>? progress = null)
    {
        AppUtils.Assert(sourceDirectory.IsDirectoryExists(), new DirectoryNotFoundException($"源目录不存在: {sourceDirectory}"));

        string? destinationDir = Path.GetDirectoryName(destinationZipFilePath);
        destinationDir.TryCreateDir();
        destinationZipFilePath.DeleteFileIfExistOr();

        IEnumerable<string> files = sourceDirectory.GetFiles(true);
        // If every file is empty, totalBytes is 0 and each file reports 100.
        double totalBytes = files.Sum(f => new FileInfo(f).Length);
        double processedBytes = 0;

        using (ZipArchive archive = ZipFile.Open(destinationZipFilePath, ZipArchiveMode.Create))
        {
            foreach (string file in files)
            {
                // The entry name is the path relative to the source directory, with or without a
                // trailing separator. For example, "C:\src" and "C:\src\a\b.txt" give "a\b.txt".
                ZipArchiveEntry entry = archive.CreateEntry(Path.GetRelativePath(sourceDirectory, file));
                entry.LastWriteTime = File.GetLastWriteTime(file);

                using FileStream fileStream = File.OpenRead(file);
                using Stream entryStream = entry.Open();
                await fileStream.CopyToAsync(entryStream).ConfigureAwait(false);

                processedBytes += fileStream.Length;
                // A percentage from 0 to 100 is reported after each file. For example, 30 of 120
                // bytes reports 25.
                progress?.Report(totalBytes > 0 ? processedBytes / totalBytes * 100 : 100);
            }
        }
    }
}
