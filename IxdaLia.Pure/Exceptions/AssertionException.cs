/*
 * Exception types for failed guard checks. OperationValidationException derives from
 * AssertionException, so a handler that catches AssertionException also receives it.
 */
using System;

namespace IxdaLia.Pure.Exceptions
{
    /// <summary>
    /// 断言失败
    /// </summary>
    public class AssertionException : Exception
    {
        public AssertionException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// 操作不合法
    /// </summary>
    public class OperationValidationException : AssertionException
    {
        public OperationValidationException(string message) : base(message)
        {
        }
    }
}
