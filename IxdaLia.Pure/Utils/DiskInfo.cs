/*
 * Copies a DriveInfo into a read-only struct. The constructor reads each drive property once and
 * stores it, turning the three byte counts into gigabytes rounded to one decimal. Later reads
 * return the stored values. ToString and the debugger display both print those values, and
 * ToString adds a GB suffix to the sizes.
 */
using System.Diagnostics;
using System.IO;

namespace IxdaLia.Pure.Utils
{
    /// <summary>
    /// 磁盘(Disk)信息。
    /// </summary>
    [DebuggerDisplay("Name={Name}, IsReady={IsReady}, DriveType={DriveType}, DriveFormat={DriveFormat}, VolumeLabel={VolumeLabel}, TotalSize={TotalSize}, TotalFreeSpace={TotalFreeSpace}, AvailableFreeSpace={AvailableFreeSpace}")]
    public struct DiskInfo
    {
        public DiskInfo(DriveInfo device)
        {
            AppUtils.AssertNotNull(device, nameof(DriveInfo));
            // The drive must be ready here, because DriveInfo throws IOException when DriveFormat,
            // VolumeLabel or the size properties are read on a drive that is not ready.
            DriveFormat = device.DriveFormat;
            DriveType = device.DriveType;
            IsReady = device.IsReady;
            Name = device.Name;
            RootDirectory = device.RootDirectory;
            VolumeLabel = device.VolumeLabel;
            // AvailableFreeSpace is private, so only ToString and the debugger display show it.
            AvailableFreeSpace = ToGigabytes(device.AvailableFreeSpace);
            TotalFreeSpace = ToGigabytes(device.TotalFreeSpace);
            TotalSize = ToGigabytes(device.TotalSize);
        }

        /// <summary>
        /// 获取磁盘的名称。
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// 获取根目录目录。
        /// </summary>
        public DirectoryInfo RootDirectory { get; }

        /// <summary>
        /// 获取可用的空闲空间，以GB为单位。
        /// </summary>
        private double AvailableFreeSpace { get; }

        /// <summary>
        /// 获取可用的总可用空间，以GB为单位。
        /// </summary>
        public double TotalFreeSpace { get; }

        /// <summary>
        /// 获取驱动器上存储空间的总大小，以GB为单位。
        /// </summary>
        public double TotalSize { get; }

        /// <summary>
        /// 获取驱动器上装载的文件系统的名称。
        /// </summary>
        public string DriveFormat { get; }

        /// <summary>
        /// 获取驱动器类型。
        /// </summary>
        public DriveType DriveType { get; }

        /// <summary>
        /// 获取一个表示驱动器是否准备就绪的值。
        /// </summary>
        public bool IsReady { get; }

        /// <summary>
        /// 获取驱动器的卷标。
        /// </summary>
        public string VolumeLabel { get; }

        public override string ToString()
        {
            return string.Format("Name={0}, IsReady={1}, DriveType={2}, DriveFormat={3}, VolumeLabel={4}, TotalSize={5}GB, TotalFreeSpace={6}GB, AvailableFreeSpace={7}GB", Name, IsReady, DriveType, DriveFormat, VolumeLabel, TotalSize, TotalFreeSpace, AvailableFreeSpace);
        }

        /// <summary>
        /// Divides by 1024 three times, then rounds to one decimal. For example, 500,107,862,016
        /// bytes is about 465.76, which rounds to 465.8.
        /// </summary>
        internal static double ToGigabytes(long bytes)
        {
            return System.Math.Round(bytes / 1024.0 / 1024 / 1024, 1);
        }
    }
}
