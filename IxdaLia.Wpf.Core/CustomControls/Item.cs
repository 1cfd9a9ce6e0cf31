/*
 * Holds one character cell of a code entry box together with a flag for whether that cell shows
 * focus, storing both through the base class's SetProperty.
 */
namespace IxdaLia.Wpf.Core.CustomControls;

using IxdaLia.Pure.BaseModels;

public class Item : NotifyBase
{
    /// <summary>
    /// Static value that each new item copies into its character at construction and that cleared
    /// cells are reset to.
    /// </summary>
    public static char Empty;

    private bool _isFocused;
    public char Char
    {
        get => _char;
        set => SetProperty(ref _char, value);
    }

    public bool IsFocused
    {
        get => _isFocused;
        set => SetProperty(ref _isFocused, value);
    }

    private char _char = Empty;

    public Item() : base(false)
    {
    }
}
