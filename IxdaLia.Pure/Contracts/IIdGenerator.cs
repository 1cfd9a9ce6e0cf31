namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// Id生成器
    /// </summary>
    /// <typeparam name="T">Id类型</typeparam>
    public interface IIdGenerator<T>
    {
        /// <summary>
        /// 生成一个新的Id
        /// </summary>
        T CreateId();
    }
}
