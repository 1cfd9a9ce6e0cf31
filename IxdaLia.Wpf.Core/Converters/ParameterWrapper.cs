namespace IxdaLia.Wpf.Core.Converters;

using System.Windows;

/// <summary>
///     参数
/// </summary>
public struct ParameterWrapper
{
    /// <summary>
    ///     用来控制唯一的那个单殊的比例因子
    /// </summary>
    public EnumThickness Direction { get; set; }

    /// <summary>
    ///     用来控制唯一的那个单殊的比例因子
    /// </summary>
    public object Factor { get; set; }
}
