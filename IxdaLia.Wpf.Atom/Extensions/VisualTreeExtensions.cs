/*
 * Walks the visual tree upward to find the nearest ancestor of a requested type.
 */
using System.Windows;
using System.Windows.Media;

namespace IxdaLia.Wpf.Atom.Extensions
{
    /// <summary>
    /// 可视树扩展
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// 沿可视树向上查找第一个 <typeparamref name="T"/> 类型的祖先（不含自身），找不到时返回 null
        /// </summary>
        public static T? GetVisualAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            // Starts from the parent, so the element itself is never returned even when it is a T.
            var parent = VisualTreeHelper.GetParent(element);
            while (parent is not null and not T)
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            // parent is either a T or null here; null means the root was reached.
            return parent as T;
        }
    }
}
