namespace IxdaLia.Pure.Extensions
{
    /// <summary>
    /// 比较运算符，用于<see cref="ExpressionExtensions.ToOperation(System.Linq.Expressions.Expression, Operator, object)"/>
    /// </summary>
    public enum Operator
    {
        /// <summary>
        /// 等于
        /// </summary>
        Equal,

        /// <summary>
        /// 不等于
        /// </summary>
        NotEqual,

        /// <summary>
        /// 大于
        /// </summary>
        Greater,

        /// <summary>
        /// 大于等于
        /// </summary>
        GreaterEqual,

        /// <summary>
        /// 小于
        /// </summary>
        Less,

        /// <summary>
        /// 小于等于
        /// </summary>
        LessEqual,

        /// <summary>
        /// 以指定字符串开头
        /// </summary>
        Starts,

        /// <summary>
        /// 以指定字符串结尾
        /// </summary>
        Ends,

        /// <summary>
        /// 包含指定字符串
        /// </summary>
        Contains,
    }
}
