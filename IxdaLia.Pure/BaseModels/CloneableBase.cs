using System;

namespace IxdaLia.Pure.BaseModels
{
    /// <summary>
    /// 可克隆模型基类（ModelHelper 生成的数据类默认继承此类）
    /// </summary>
    public abstract class CloneableBase : ICloneable
    {
        /// <summary>
        /// 浅表复制
        /// </summary>
        public virtual object Clone() => MemberwiseClone();
    }
}
