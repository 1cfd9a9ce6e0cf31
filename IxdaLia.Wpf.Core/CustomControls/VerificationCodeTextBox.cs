/*
 * Extends TextBox into a fixed-length code entry whose characters are mirrored into a list of Item
 * cells for the template to display. Setting Count to a positive number limits MaxLength, trims
 * the text and rebuilds Items. OnApplyTemplate then refreshes the cells and hooks keyboard, text
 * and focus events that keep each cell's Char and IsFocused in step with Text. Items must hold at
 * least Count cells by the time the template applies and focus arrives, which Count's callback
 * provides once Count is positive.
 */
namespace IxdaLia.Wpf.Core.CustomControls;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using IxdaLia.Pure;
using IxdaLia.Pure.Extensions;

/// <summary>
///     验证码输入框
/// </summary>
[DebuggerDisplay("{GetDebuggerDisplay(),nq}")]
public class VerificationCodeTextBox : TextBox
{
    /// <summary>
    ///     绑定输入提示框 <see cref="Border" 的数量 />
    /// </summary>
    public int Count
    {
        get => (int)this.GetValue(CountProperty);
        set => this.SetValue(CountProperty, value);
    }

    /// <summary>
    ///     绑定的输入提示框 <see cref="Border" />数据
    /// </summary>
    public IList<Item> Items
    {
        get => (IList<Item>)this.GetValue(ItemsProperty);
        set => this.SetValue(ItemsProperty, value);
    }

    /// <summary>
    /// Used by the DebuggerDisplay attribute to show Count and the cell characters in the debugger.
    /// </summary>
    private string GetDebuggerDisplay()
    {
        var items = this.Items is not null
            ? StringExtensions.Join(",", this.Items.Select(i => i.Char))
            : string.Empty;
        return $"Count:{this.Count}, items=[{items}]";
    }

    /// <summary>
    ///     设置正确的显示数据
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Runs once here so the cells match any text set before the template was applied.
        UpdateItems(this);

        this.PreviewKeyDown += (_, e) =>
        {
            // Space is swallowed so it never enters the code.
            e.Handled = e.Key == Key.Space;
        };

        this.TextChanged += (sender, _) =>
        {
            if (sender is VerificationCodeTextBox verification)
            {
                // Every text change rewrites all cells, so typing, deleting and pasting all resync
                // the same way.
                UpdateItems(verification);
            }
        };

        this.GotFocus += (_, _) =>
        {
            // Focus goes to the cell of the last typed character, or to the first cell when the
            // text is empty. Example: text "12" focuses cell 1.
            this.Items[Math.Max(0, this.Text.Length - 1)].IsFocused = true;
        };

        this.LostFocus += (_, _) =>
        {
            // Losing focus clears every cell's flag, so no cell shows focus.
            foreach (var item in this.Items)
            {
                item.IsFocused = false;
            }
        };
    }

    /// <summary>
    ///     绑定输入提示框 <see cref="Border" 的数量 />
    /// </summary>
    public static readonly DependencyProperty CountProperty =
        DependencyProperty.Register(
            nameof(Count),
            typeof(int),
            typeof(VerificationCodeTextBox),
            new PropertyMetadata(0,
                (sender, e) =>
                {
                    if (sender is VerificationCodeTextBox verification
                        && e.NewValue is int count and > 0)
                    {
                        // MaxLength limits typing to count characters. Text is reset through
                        // TryGetLeft(count) before its length is read, so the cells are filled
                        // from that result.
                        verification.MaxLength = count;
                        verification.Text = verification.Text.TryGetLeft(count);
                        var currentCount = verification.Text.Length;
                        var items = new Item[count];
                        for (int i = 0; i < items.Length; i++)
                        {
                            var item = new Item();
                            // Cells up to the text length take its characters, and the last filled
                            // cell is marked only when the box has focus. Example: count 4 with
                            // text "ab" fills cells 0 and 1 and may focus cell 1.
                            if (i <= currentCount - 1)
                            {
                                item.Char = verification.Text[i];
                                if (verification.IsFocused && i == currentCount - 1)
                                {
                                    item.IsFocused = true;
                                }
                            }

                            items[i] = item;
                        }

                        // A new array replaces Items, so the old cells are dropped and bindings to
                        // Items see a new list of fixed size.
                        verification.Items = items;
                    }
                }));

    /// <summary>
    ///     绑定的输入提示框 <see cref="Border" />数据
    /// </summary>
    public static readonly DependencyProperty ItemsProperty =
        DependencyProperty.Register(
            nameof(Items),
            typeof(IList<Item>),
            typeof(VerificationCodeTextBox));

    /// <summary>
    ///     更新绑定的数据项
    /// </summary>
    /// <param name="verification">验证码输入框</param>
    private void UpdateItems(VerificationCodeTextBox verification)
    {
        // Loops up to Count and indexes Items directly, so Items needs at least Count entries.
        for (int i = 0; i < this.Count; i++)
        {
            verification.Items[i].Char = i < verification.Text.Length
                ? verification.Text[i]
                : Item.Empty;
            // Uses the same focus rule as GotFocus, but sets it whether or not the box currently
            // has focus.
            verification.Items[i].IsFocused = i == Math.Max(0, verification.Text.Length - 1);
        }
    }
}
