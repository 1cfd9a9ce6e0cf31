/*
 * Bit flags for modifier keys; Alt|Control|Shift combine to 0x7.
 */
using System;

namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 修饰按键，值为Windows RegisterHotKey的MOD_值。
    /// </summary>
    [Flags]
    public enum CustomModifierKeys
    {
        None = 0,
        Alt = 0x1,
        Control = 0x2,
        Shift = 0x4,
    }
}
