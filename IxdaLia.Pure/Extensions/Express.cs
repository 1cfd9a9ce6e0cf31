using System.Linq.Expressions;

namespace IxdaLia.Pure.Extensions
{
    /// <summary>
    /// 表达式创建帮助类
    /// </summary>
    public static class Express
    {
        /// <summary>
        /// 创建类型为<typeparamref name="T"/>的参数表达式
        /// </summary>
        public static ParameterExpression CreateParameter<T>() => Expression.Parameter(typeof(T));
    }
}
