/*
 * Flag set naming the four sides of a box, one bit per side, with the combined members built by
 * OR.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace IxdaLia.Wpf.Core.Converters
{
    [Flags]
    public enum EnumThickness
    {
        /// <summary>
        /// All is 15, every side bit set; Horizontal is 1|4 = 5 and NoTop is 1|4|8 = 13.
        /// </summary>
        All = 15,
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8,
        Left_Top = Left | Top,
        Top_Right = Top | Right,
        Right_Bottom = Right | Bottom,
        Bottom_Left = Bottom | Left,
        Horizontal = Left | Right,
        Vertical = Top | Bottom,
        NoLeft = Top | Right | Bottom,
        NoRight = Left | Top | Bottom,
        NoTop = Left | Right | Bottom,
        NoBottom = Left | Top | Right
    }
}
