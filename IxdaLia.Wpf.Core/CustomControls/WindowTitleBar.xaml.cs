/*
 * Code-behind for a window title bar that drags, restores and maximizes its host window and hosts
 * caller-supplied elements in two panels. The Left and Right collections are copied into the
 * panels named Left and Right when those properties change. CanResize adds or removes a
 * double-click binding to the maximize command. Mouse moves with the left button held drag or
 * restore the window, and a toggle handler slides the bar and its toggle button with one
 * storyboard.
 */
namespace IxdaLia.Wpf.Core.CustomControls;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

/// <summary>
/// WindowTitleBar.xaml 的交互逻辑
/// </summary>
public partial class WindowTitleBar : UserControl
{
    public WindowTitleBar()
    {
        this.InitializeComponent();
        // The whole bar, not one part of it, handles dragging.
        this.MouseMove += this.Move_OnMouseMove;
        // CanResize defaults to true, which raises no change, so its double-click binding is added here.
        OnCanResizeChanged(this, new DependencyPropertyChangedEventArgs(CanResizeProperty, false, this.CanResize));
    }

    #region Property

    /// <summary>
    /// Each element of the new collection is appended to the Left panel. Elements from an earlier
    /// collection are not removed, so assigning a second collection adds to the first.
    /// </summary>
    private static void OnLeftCollectionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is WindowTitleBar bar
            && e.NewValue is ElementCollection collection)
        {
            foreach (var item in collection)
            {
                bar.Left.Children.Add(item);
            }
        }
    }

    /// <summary>
    /// Elements aligned Left are inserted at the front of the Right panel and others are appended.
    /// Because each left-aligned item is inserted at 0, their relative order reverses: A then B
    /// ends up as B, A.
    /// </summary>
    private static void OnRightCollectionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is WindowTitleBar bar
            && e.NewValue is ElementCollection collection)
        {
            foreach (var item in collection)
            {
                if (item.HorizontalAlignment is HorizontalAlignment.Left)
                {
                    bar.Right.Children.Insert(0, item);
                }
                else
                {
                    bar.Right.Children.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// 标题栏最左边集合
    /// </summary>
    public ElementCollection LeftCollection
    {
        get => (ElementCollection)this.GetValue(LeftCollectionProperty);
        set => this.SetValue(LeftCollectionProperty, value);
    }

    /// <summary>
    /// Null by default, so the callback only runs when a collection is assigned, for example from
    /// XAML.
    /// </summary>
    public static readonly DependencyProperty LeftCollectionProperty =
        DependencyProperty.Register(
            nameof(LeftCollection),
            typeof(ElementCollection),
            typeof(WindowTitleBar),
            new PropertyMetadata(
                defaultValue: null,
                propertyChangedCallback: OnLeftCollectionChanged));

    /// <summary>
    /// 标题栏最由边集合
    /// </summary>
    public ElementCollection RightCollection
    {
        get => (ElementCollection)this.GetValue(RightCollectionProperty);
        set => this.SetValue(RightCollectionProperty, value);
    }

    /// <summary>
    /// Null by default, so the callback only runs when a collection is assigned.
    /// </summary>
    public static readonly DependencyProperty RightCollectionProperty =
        DependencyProperty.Register(
            nameof(RightCollection),
            typeof(ElementCollection),
            typeof(WindowTitleBar),
            new PropertyMetadata(
                defaultValue: null,
                propertyChangedCallback: OnRightCollectionChanged));

    /// <summary>
    /// 标题栏是否可伸缩, 改变将自动改变标题栏双击时 <see cref="SystemCommands.MaximizeWindowCommand" />的绑定 <see cref="InputBindings" />
    /// </summary>
    public bool CanResize
    {
        get => (bool)this.GetValue(CanResizeProperty);
        set => this.SetValue(CanResizeProperty, value);
    }

    public static readonly DependencyProperty CanResizeProperty =
        DependencyProperty.Register(
            nameof(CanResize),
            typeof(bool),
            typeof(WindowTitleBar),
            new PropertyMetadata(
                defaultValue: true,
                propertyChangedCallback: OnCanResizeChanged));

    private static void OnCanResizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is WindowTitleBar bar)
        {
            // Any value other than boxed true counts as false here.
            if (e.NewValue is not true)
            {
                var bindings = bar.InputBindings;
                // Walks backwards so removing at index k does not shift the bindings still to check.
                for (int k = bindings.Count - 1; k >= 0; k--)
                {
                    // Only a left double-click bound to the maximize command is removed, and other
                    // input bindings stay.
                    if (bindings[k] is MouseBinding mouseBinding 
                        && mouseBinding.MouseAction == MouseAction.LeftDoubleClick
                        && mouseBinding.Command == SystemCommands.MaximizeWindowCommand
                        )
                    {
                        bindings.Remove(bindings[k]);
                    }
                }
            }
            else
            {
                // Each change to true adds a new binding without checking for an existing one.
                // Setting true while already true raises no change, so no duplicate is added that
                // way.
                bar.InputBindings.Add(
                    new MouseBinding(SystemCommands.MaximizeWindowCommand,
                        new MouseGesture(MouseAction.LeftDoubleClick)));
            }
        }
    }

    /// <summary>
    /// 标题栏是否仅保留最少的功能
    /// </summary>
    public bool OnlyLeastFunction
    {
        get => (bool)this.GetValue(OnlyLeastFunctionProperty);
        set => this.SetValue(OnlyLeastFunctionProperty, value);
    }

    /// <summary>
    /// Has no change callback in this class, and the default is false.
    /// </summary>
    public static readonly DependencyProperty OnlyLeastFunctionProperty =
        DependencyProperty.Register(
            nameof(OnlyLeastFunction),
            typeof(bool),
            typeof(WindowTitleBar),
            new PropertyMetadata(defaultValue: false));

    #endregion

    #region Event

    /// <summary>
    /// 整个标题栏的鼠标移动事件，目标窗口自适应移动
    /// </summary>
    private void Move_OnMouseMove(object sender, MouseEventArgs e)
    {
        // Marked handled before any check, so parent elements never see the move, even when no
        // button is pressed.
        e.Handled = true;

        if (e.LeftButton == MouseButtonState.Pressed)
        {
            var window = Window.GetWindow(this);
            // A bar that is not yet inside a window does nothing.
            if (window is null)
            {
                return;
            }

            // Dragging a maximized window first restores it, then places it so the pointer keeps
            // the same proportional spot along the bar.
            if (window.WindowState is WindowState.Maximized)
            {
                window.WindowState = WindowState.Normal;
                //计算鼠标和最大化窗口位置的相对位置准备运行
                //这里的鼠标位置是还原后的位置
                var position = e.MouseDevice.GetPosition(window);
                // Example: pointer X 960, bar width 800, work area 1920 gives Left = 960 - 960 *
                // (800 / 1920) = 560.
                window.Left = position.X - position.X * (this.ActualWidth / SystemParameters.WorkArea.Width);
                window.Top = position.Y - position.Y * (this.ActualHeight / SystemParameters.MaximizedPrimaryScreenHeight);
            }
            else
            {
                // DragMove runs only in the normal state. After a restore, the next MouseMove with
                // the button still held starts the drag.
                window.DragMove();
            }
        }
    }

    /// <summary>
    /// 当左上角的下拉菜单按钮被点击，隐藏和显示上下两个工具栏
    /// </summary>
    private void Slider_CheckedStatusChanged(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource is UIElement element)
        {
            // A top margin of zero means the bar is showing. It then slides up by its own height
            // while the button moves down by the same amount and stays visible; otherwise both
            // return to 0.
            if (this.Margin.Top == 0)
            {
                YAnimation(element, -this.ActualHeight, this.ActualHeight);
            }
            else
            {
                YAnimation(element, 0, 0);
            }
        }

        // Set after the animation starts so the routed event stops at the bar.
        e.Handled = true;
    }

    #endregion

    #region Tools

    /// <summary>
    ///  上下两个工具栏的动画
    /// </summary>
    /// <param name="element">下拉按钮</param>
    /// <param name="containerYTo">整个父控件下一个位置</param>
    /// <param name="buttonYTo">控件动画下一个位置</param>
    void YAnimation(UIElement element, double containerYTo, double buttonYTo)
    {
        // Both animations last one second in the same storyboard, so the bar and the button move
        // together.
        var storyboard = new Storyboard();

        // 动画：指定长度和速度
        var containerAnimation =
            new ThicknessAnimation(Margin, new Thickness(0, containerYTo, 0, 0), new Duration(TimeSpan.FromSeconds(1)));
        // 动画呈现对象：指定
        Storyboard.SetTarget(containerAnimation, this);
        // 设置目标的目标属性为父标题栏的边距
        Storyboard.SetTargetProperty(containerAnimation, new PropertyPath("Margin"));

        // 添加动画
        storyboard.Children.Add(containerAnimation);

        // 设置了RenderTransform为TranslateTransform则不应该为null，添加断言保证不为空
        Debug.Assert(element.RenderTransform is TranslateTransform, "标题栏下拉按钮的TranslateTransform不允许未定义");
        // Starts from the button's current Y offset, so toggling again mid-animation continues
        // from where the button is.
        var from = (element.RenderTransform as TranslateTransform).Y; // 下拉按钮的当前y轴的位置
        var buttonAnimation = new DoubleAnimation(@from, buttonYTo, new Duration(TimeSpan.FromSeconds(1)));
        Storyboard.SetTarget(buttonAnimation, element);
        // The path runs through RenderTransform to TranslateTransform.Y, so the transform instance
        // already on the element is what gets animated.
        Storyboard.SetTargetProperty(buttonAnimation, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));
        storyboard.Children.Add(buttonAnimation);

        storyboard.Begin();
    }

    #endregion
}

/// <summary>
/// 标题栏的元素集合
/// </summary>
public sealed class ElementCollection : List<FrameworkElement>
{
}
