using System.Linq;

namespace IxdaLia.Wpf.Atom.Contracts.FileFilters
{
    /// <summary>
    /// 由描述和扩展名组成的过滤器，如 new FileFilter("文本文件", "txt", ".csv") 得到 "文本文件|*.txt;*.csv"
    /// </summary>
    public class FileFilter : IFileFilter
    {
        public FileFilter(string description, params string[] extensions)
            => Filter = description + "|" + string.Join(";", extensions.Select(e => "*." + e.TrimStart('*', '.')));

        /// <inheritdoc />
        public string Filter { get; }
    }
}
