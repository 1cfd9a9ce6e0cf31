namespace IxdaLia.Wpf.Atom.Contracts.FileFilters
{
    /// <summary>
    /// 文件对话框的过滤器
    /// </summary>
    public interface IFileFilter
    {
        /// <summary>
        /// 对话框使用的过滤文本，如 "文本文件|*.txt;*.csv"
        /// </summary>
        string Filter { get; }
    }
}
