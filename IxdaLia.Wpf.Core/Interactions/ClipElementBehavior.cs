/*
 * Rounds off an element's clip to match its size: each resize builds a new rounded rectangle
 * covering the element, with both radii read from the attached ClipCornerRadius value at that
 * moment.
 */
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
    protected override void OnAttached()
    {
        AssociatedObject.SizeChanged += AssociatedObject_SizeChanged;
        base.OnAttached();
    }

    private void AssociatedObject_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        var element = AssociatedObject;
        var cornerRadius = MyAttachProperty.GetClipCornerRadius(element);
        // The clip is rebuilt only on SizeChanged, so a changed radius takes effect at the next
        // resize. Example: 200×100 with radius 8 gives Rect(0,0,200,100), RadiusX=RadiusY=8.
        element.Clip = new RectangleGeometry
        {
            RadiusX = cornerRadius,
            RadiusY = cornerRadius,
            Rect = new Rect(0, 0, element.ActualWidth, element.ActualHeight)
        };
    }

    protected override void OnDetaching()
    {
        AssociatedObject.SizeChanged -= AssociatedObject_SizeChanged;
        base.OnDetaching();
    }
}
