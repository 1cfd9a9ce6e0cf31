using System.Collections.Generic;

namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 全局热键管理器。
    /// </summary>
    public interface IGlobalHotKeyManager : IHotKeyManager<CustomKeys, CustomModifierKeys>
    {
        /// <summary>
        /// 将所有热键组恢复至上一次成功注册后的状态。
        /// </summary>
        void GoBack();

        /// <summary>
        /// 提交所有热键组，返回含有提交失败热键的热键组。
        /// </summary>
        IEnumerable<IHotKeyGroup<CustomKeys, CustomModifierKeys>> Submit();
    }
}
