using System;

namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 表示一个保存在配置文件中的<see cref="IHotKeyGroup{EK, MK}"/>。
    /// </summary>
    /// <typeparam name="EK">表示用于触发的按键的枚举类型。</typeparam>
    /// <typeparam name="MK">表示用作修饰使用的按键的枚举类型。</typeparam>
    public interface IConfigFileHotKeyGroup<EK, MK> : IHotKeyGroup<EK, MK>
        where EK : Enum
        where MK : Enum
    {
        /// <summary>
        /// 该分组在配置文件中所存储位置的文本<see cref="Array"/>。
        /// </summary>
        string[] SectionLocation { get; }
    }
}
