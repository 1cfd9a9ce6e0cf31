/*
 * Adds property-change notification on top of exception reporting. Setters call SetProperty, which
 * stores the value and raises PropertyChanged only when the new value differs from the old one.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IxdaLia.Pure.BaseModels
{
    /// <summary>
    /// 属性变更通知基类
    /// </summary>
    public abstract class NotifyBase : ExceptionBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <param name="throwWhenExceptionOccurredEvent">未设置 ExceptionOccurredEventHandler 时,发生异常，是否抛出</param>
        protected NotifyBase(bool throwWhenExceptionOccurredEvent) : base(throwWhenExceptionOccurredEvent)
        {
        }

        /// <summary>
        /// 设置属性值，值改变时通知
        /// </summary>
        /// <returns>值是否改变</returns>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            // Uses the default comparer for T, so Equals overrides decide equality; setting 5 over
            // an existing 5 returns false and raises no event.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            // The field is written before the event, so handlers that read the property see the
            // new value.
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// 通知属性已改变
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
