/*
 * Bindable enabled state for a dialog message; IsEnable starts true and notifies only on real
 * changes.
 */
using IxdaLia.Pure.BaseModels;

namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 对话框消息；视图在鼠标停留时将其禁用，离开时重新启用
    /// </summary>
    public class DialogMessage : NotifyBase
    {
        private bool _isEnable = true;

        /// <summary>
        /// Passing false drops reported exceptions that have no subscriber.
        /// </summary>
        public DialogMessage() : base(false)
        {
        }

        /// <summary>
        /// 是否启用
        /// </summary>
        public bool IsEnable
        {
            get => _isEnable;
            set => SetProperty(ref _isEnable, value);
        }
    }
}
