/*
 * Takes over Left and Right arrow handling for one TextBox. Each press computes a new caret index
 * plus selection start and end from the Control and Shift modifiers, clamps them to the text,
 * applies them and marks the key handled. The caret it last set is kept in lastCaretIndex, so a
 * later Shift press can tell which end of a selection moves; losing focus clears it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Evergine.Editor.WPF.Toolkit.Controls
{
    internal class UpDownSelectionHelper
    {
        private readonly TextBox textBox;

        /// <summary>
        /// Null until the first arrow press, and null again after the box loses focus.
        /// </summary>
        private int? lastCaretIndex;

        public UpDownSelectionHelper(TextBox textBox)
        {
            this.textBox = textBox;
            this.textBox.PreviewKeyDown += this.TextBox_PreviewKeyDown;
            this.textBox.LostFocus += this.TextBox_LostFocus;
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            this.lastCaretIndex = null;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Right || e.Key == Key.Left)
            {
                // The caret index is read again when nothing is stored, a selection exists or the
                // real caret has moved away from the stored index.
                if (!this.lastCaretIndex.HasValue || this.textBox.SelectionLength > 0 || this.lastCaretIndex.Value != this.textBox.CaretIndex)
                {
                    this.lastCaretIndex = this.textBox.CaretIndex;
                }

                var length = this.textBox.Text.Length;
                var caret = this.lastCaretIndex.Value;
                var start = this.textBox.SelectionStart;
                var end = this.textBox.SelectionStart + this.textBox.SelectionLength;
                int step = e.Key == Key.Right ? 1 : -1;
                var mods = Keyboard.Modifiers;

                if (mods.HasFlag(ModifierKeys.Control) && !mods.HasFlag(ModifierKeys.Shift))
                {
                    // Control alone jumps to an end of the text: with length 8, Right gives 8 and
                    // Left gives −8, which the clamp below turns into 0.
                    caret = length * step;
                    start = caret;
                    end = caret;
                }
                else if (!mods.HasFlag(ModifierKeys.Control) && mods.HasFlag(ModifierKeys.Shift))
                {
                    if (this.textBox.SelectionLength > 0)
                    {
                        if (end == caret)
                        {
                            end += step;
                        }
                        else if (start == caret)
                        {
                            start += step;
                        }
                    }

                    // With no selection, start and end stay at SelectionStart and the clamp widens
                    // them to the caret: with caret and SelectionStart at 2 in "abcdef",
                    // Shift+Right gives caret 3 and selects from 2 to 3.
                    caret += step;
                }
                else if (mods.HasFlag(ModifierKeys.Control) && mods.HasFlag(ModifierKeys.Shift))
                {
                    // Control and Shift push the caret past the text: with length 8 and a
                    // selection from 3 to 5, Right gives 11, which is clamped to 8, so 3 to 8 ends
                    // up selected.
                    caret = start + (length * step);
                }
                else if (this.textBox.SelectionLength > 0)
                {
                    caret = e.Key == Key.Right ? end : start;
                    start = caret;
                    end = caret;
                }
                else
                {
                    caret += step;
                    start = caret;
                    end = caret;
                }

                // After clamping, start never exceeds caret and end is never below it, so the
                // length passed to Select is never negative.
                caret = Math.Max(0, Math.Min(caret, length));
                start = Math.Min(caret, Math.Max(0, Math.Min(start, length)));
                end = Math.Max(caret, Math.Max(0, Math.Min(end, length)));

                this.textBox.CaretIndex = caret;
                this.lastCaretIndex = caret;
                this.textBox.Select(start, end - start);
                // Marking the event handled keeps the TextBox from applying its own arrow movement
                // on top of this one.
                e.Handled = true;
            }
        }
    }
}
