/*
 * Registers three attached properties, each with the static Get and Set accessors that XAML needs
 * to use it on any DependencyObject. The clip corner radius defaults to 0, and the command and its
 * parameter default to null. The class only stores the values. Nothing here reacts when a value
 * changes.
 */
using System.Windows;
using System.Windows.Input;

namespace IxdaLia.Wpf.Atom.Attaches
{
    /// <summary>
    /// 通用附加属性
    /// </summary>
    public static class MyAttachProperty
    {
        /// <summary>
        /// 裁剪圆角半径
        /// </summary>
        public static readonly DependencyProperty ClipCornerRadiusProperty =
            DependencyProperty.RegisterAttached("ClipCornerRadius", typeof(double), typeof(MyAttachProperty), new PropertyMetadata(0d));

        /// <summary>
        /// The cast to double is valid because the property is registered as double with a 0d
        /// default.
        /// </summary>
        public static double GetClipCornerRadius(DependencyObject obj) => (double)obj.GetValue(ClipCornerRadiusProperty);

        public static void SetClipCornerRadius(DependencyObject obj, double value) => obj.SetValue(ClipCornerRadiusProperty, value);

        /// <summary>
        /// 附加的命令
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(MyAttachProperty), new PropertyMetadata(null));

        /// <summary>
        /// Returns null when no command has been set, because the registered default is null.
        /// </summary>
        public static ICommand GetCommand(DependencyObject obj) => (ICommand)obj.GetValue(CommandProperty);

        public static void SetCommand(DependencyObject obj, ICommand value) => obj.SetValue(CommandProperty, value);

        /// <summary>
        /// 附加命令的参数
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(MyAttachProperty), new PropertyMetadata(null));

        /// <summary>
        /// Any object or null can be stored; no type check is made.
        /// </summary>
        public static object GetCommandParameter(DependencyObject obj) => obj.GetValue(CommandParameterProperty);

        public static void SetCommandParameter(DependencyObject obj, object value) => obj.SetValue(CommandParameterProperty, value);
    }
}
