using System.Windows;
using System.Windows.Media;
using IxdaLia.Wpf.Atom.Attaches;
using Microsoft.Xaml.Behaviors;

namespace IxdaLia.Wpf.Core.Interactions;

/// <summary>
///     按圆角半径裁剪元素
/// </summary>
public class ClipElementBehavior : Behavior<FrameworkElement>
{
    /// <summary>
    /// The clip is only computed on SizeChanged, so a corner radius changed later takes effect at
    /// the next resize.
    /// </summary>
    protected override void OnAttached()
    {
        AssociatedObject.SizeChanged += AssociatedObject_SizeChanged;
        base.OnAttached();
    }

    private void AssociatedObject_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        var f = AssociatedObject;
        var cornerRadius = MyAttachProperty.GetClipCornerRadius(f);
        // The rectangle matches the current actual size, e.g. 100x40 with radius 8 clips to a
        // 100x40 rounded rectangle.
        f.Clip = new RectangleGeometry
        {
            RadiusX = cornerRadius,
            RadiusY = cornerRadius,
            Rect = new Rect(0, 0, f.ActualWidth, f.ActualHeight)
        };
    }

    protected override void OnDetaching()
    {
        AssociatedObject.SizeChanged -= AssociatedObject_SizeChanged;
        base.OnDetaching();
    }
}
