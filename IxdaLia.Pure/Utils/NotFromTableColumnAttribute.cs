/*
 * A marker attribute for properties that carries no data. Code that reads the attribute decides
 * what it means.
 */
using System;

namespace IxdaLia.Pure.Utils
{
    /// <summary>
    /// 消除从SQL查询出来的对象转成模型迁移的冲突
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NotFromTableColumnAttribute : Attribute
    {
        public NotFromTableColumnAttribute()
        {
        }
    }
}
