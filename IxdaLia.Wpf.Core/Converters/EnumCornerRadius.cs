/*
 * Flag set naming the four corners of a rectangle, one bit each, so every named combination is a
 * bitwise OR of single corners.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace IxdaLia.Wpf.Core.Converters
{
    [Flags]
    public enum EnumCornerRadius
    {
        /// <summary>
        /// All is 15, the OR of the corner bits 1, 2, 4 and 8; a value missing one bit leaves that
        /// corner out, e.g. NoLeftTop is 2|4|8 = 14.
        /// </summary>
        All = 15,
        LeftTop = 1,
        RightTop = 2,
        RightBottom = 4,
        LeftBottom = 8,
        Left = LeftTop | LeftBottom,
        Right = RightTop | RightBottom,
        Top = LeftTop | RightTop,
        Bottom = LeftBottom | RightBottom,
        LeftTop_RightBottom = LeftTop | RightBottom,
        RightTop_LeftBottom = RightTop | LeftBottom,
        NoLeftTop = RightTop | RightBottom | LeftBottom,
        NoLeftBottom = LeftTop | RightTop | RightBottom,
        NoRightTop = LeftTop | RightBottom | LeftBottom,
        NoRightBottom = LeftTop | RightTop | LeftBottom
    }
}
