namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 保存在配置文件中的全局热键分组。
    /// </summary>
    public interface IGlobalConfigFileHotKeyGroup : IGlobalHotKeyGroup, IConfigFileHotKeyGroup<CustomKeys, CustomModifierKeys>
    {
    }
}
