namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 全局热键分组。
    /// </summary>
    public interface IGlobalHotKeyGroup : IHotKeyGroup<CustomKeys, CustomModifierKeys>
    {
    }
}
