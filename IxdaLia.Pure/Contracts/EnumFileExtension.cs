namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 数据文件扩展名
    /// </summary>
    public enum EnumFileExtension
    {
        /// <summary>
        /// .csv，逗号分隔
        /// </summary>
        Csv,

        /// <summary>
        /// .log，制表符分隔
        /// </summary>
        Log,
    }
}
