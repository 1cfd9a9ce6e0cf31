namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 有序Guid的类型，按数据库比较Guid的字节顺序区分
    /// </summary>
    public enum SequentialGuidType
    {
        /// <summary>
        /// MySql、PostgreSql：按字符串形式排序，时间戳在前
        /// </summary>
        MysqlOrPostgresql,

        /// <summary>
        /// Oracle：按字节顺序排序，时间戳在前
        /// </summary>
        Oracle,

        /// <summary>
        /// SqlServer：先比较末尾6个字节，时间戳在后
        /// </summary>
        SqlServer,
    }
}
