using System;
using System.Collections.Generic;

namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 表示一个由修饰按键与触发按键组合而成的热键，按名称比较（不区分大小写）。
    /// </summary>
    /// <typeparam name="EK">表示用于触发的按键的枚举类型。</typeparam>
    /// <typeparam name="MK">表示用作修饰使用的按键的枚举类型。</typeparam>
    public interface IHotKey<EK, MK> : IEquatable<IHotKey<EK, MK>>, IEqualityComparer<IHotKey<EK, MK>>
        where EK : Enum
        where MK : Enum
    {
        /// <summary>
        /// 热键名称。
        /// </summary>
        string Name { get; }

        /// <summary>
        /// 指示这个热键是否被选中使用。
        /// </summary>
        bool IsUsable { get; set; }

        /// <summary>
        /// 指示是否选择了Ctrl修饰键。
        /// </summary>
        bool IsSelectCtrl { get; set; }

        /// <summary>
        /// 指示是否选择了Shift修饰键。
        /// </summary>
        bool IsSelectShift { get; set; }

        /// <summary>
        /// 指示是否选择了Alt修饰键。
        /// </summary>
        bool IsSelectAlt { get; set; }

        /// <summary>
        /// 当前选中的触发按键。
        /// </summary>
        EK SelectedKey { get; set; }

        /// <summary>
        /// 返回修饰按键<typeparamref name="MK"/>。
        /// </summary>
        MK ModifierKey { get; }

        /// <summary>
        /// 指示此热键的当前状态于上一次提交的状态之间是否已发生变化。
        /// </summary>
        bool HasChanged { get; }

        /// <summary>
        /// 返回组合的Control+Key样式的文本。
        /// </summary>
        string CombineKeys { get; }

        /// <summary>
        /// 返回热键组合提示信息。
        /// </summary>
        string ToolTip { get; }

        /// <summary>
        /// 将热键的属性恢复至上一次提交的状态，尚无提交时恢复为默认值。
        /// </summary>
        void GoBack();

        /// <summary>
        /// 将热键的属性恢复至默认值并提交。
        /// </summary>
        bool Reset();

        /// <summary>
        /// 将此热键的状态提交至系统，相应注册或取消注册此热键。
        /// </summary>
        bool Submit();

        /// <summary>
        /// 注册此热键。
        /// </summary>
        bool TryRegister();

        /// <summary>
        /// 取消此热键的注册。
        /// </summary>
        bool TryUnRegister();
    }
}
