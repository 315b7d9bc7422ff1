/*
 * Turns a TextBox into a bounded integer field. Typed input is blocked unless every character is a
 * digit, and pasting is cancelled. The Up and Down keys run the bound increment and decrement
 * commands, and each text change clamps the value into MinValue..MaxValue. Leaving the box empty
 * fills it with DefaultValue, or with MinValue if DefaultValue is unusable. All settings are
 * dependency properties so they can be bound in XAML.
 */
using Microsoft.Xaml.Behaviors;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using UmbrellaUIModules.Common.Helper;

namespace UmbrellaUIModules.Common.Behavior
{
    public class NumericTextboxBehavior : Behavior<TextBox>
    {
        #region Dependency

        /// <summary>
        /// MaxValue and MinValue are registered without metadata, so unless bound or set they are
        /// both 0, and any positive value is clamped to 0.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(nameof(MaxValue), typeof(int), typeof(NumericTextboxBehavior));
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(nameof(MinValue), typeof(int), typeof(NumericTextboxBehavior));
        /// <summary>
        /// Kept as a string and parsed only when the box loses focus while empty.
        /// </summary>
        public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register(nameof(DefaultValue), typeof(string), typeof(NumericTextboxBehavior));
        public static readonly DependencyProperty IncrementCommandProperty = DependencyProperty.Register(nameof(IncrementCommand), typeof(ICommand), typeof(NumericTextboxBehavior));
        public static readonly DependencyProperty DecrementCommandProperty = DependencyProperty.Register(nameof(DecrementCommand), typeof(ICommand), typeof(NumericTextboxBehavior));

        public ICommand IncrementCommand
        {
            get => (ICommand)GetValue(IncrementCommandProperty);
            set => SetValue(IncrementCommandProperty, value);
        }

        public ICommand DecrementCommand
        {
            get => (ICommand)GetValue(DecrementCommandProperty);
            set => SetValue(DecrementCommandProperty, value);
        }

        public int MaxValue
        {
            get => (int)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        public int MinValue
        {
            get => (int)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        public string DefaultValue
        {
            get => (string)GetValue(DefaultValueProperty);
            set => SetValue(DefaultValueProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewTextInput += OnPreviewTextInput;
            AssociatedObject.LostFocus += LostFocus;
            AssociatedObject.TextChanged += TextChanged;
            AssociatedObject.PreviewKeyDown += KeyDown;
            // Pasting does not go through PreviewTextInput, so it needs its own hook.
            DataObject.AddPastingHandler(AssociatedObject, PastingHandler);
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each composed chunk must consist only of digits; a minus sign, decimal point or
            // space is swallowed before it reaches the text.
            e.Handled = !IsValid(e.Text);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.PreviewTextInput -= OnPreviewTextInput;
            AssociatedObject.LostFocus -= LostFocus;
            AssociatedObject.TextChanged -= TextChanged;
            AssociatedObject.PreviewKeyDown -= KeyDown;
            DataObject.RemovePastingHandler(AssociatedObject, PastingHandler);
        }

        public bool IsValid(string newText)
        {
            // A new Regex is built on every call. An empty string does not match, so empty input
            // is rejected.
            Regex regex = new Regex(@"^[0-9]+$");

            return regex.IsMatch(newText);
        }

        private void KeyDown(object sender, KeyEventArgs e)
        {
            // The key event is not marked handled, so the TextBox still processes Up and Down
            // after the command runs.
            if (e.Key == Key.Up)
            {
                if (IncrementCommand != null && IncrementCommand.CanExecute(null))
                {
                    IncrementCommand.Execute(null);
                }
            }
            else if (e.Key == Key.Down)
            {
                if (DecrementCommand != null && DecrementCommand.CanExecute(null))
                {
                    DecrementCommand.Execute(null);
                }
            }
        }

        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            if (AssociatedObject.Text != string.Empty)
            {
                // With NumberStyles.None, an all-digit string fails only when it exceeds
                // int.MaxValue. For example, "9999999999" is then replaced by MaxValue.
                if (!int.TryParse(AssociatedObject.Text, NumberStyles.None, CultureInfo.InvariantCulture, out _)
                    && AssociatedObject.Text.All(x => x >= '0' && x <= '9'))
                {
                    AssociatedObject.Text = MaxValue.ToString(CultureInfo.InvariantCulture);
                    return;
                }

                // Text that is not an integer and arrives without typing, such as a bound value or
                // a space between digits, is left unclamped; a leading minus sign still parses.
                if (!int.TryParse(AssociatedObject.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
                {
                    return;
                }

                // Clamps to the upper bound; for example, with MinValue 1 and MaxValue 100, "250"
                // becomes "100".
                if (int.Parse(AssociatedObject.Text, CultureInfo.InvariantCulture) > MaxValue)
                {
                    // Setting Text raises TextChanged again, and the nested call sees an in-range
                    // value.
                    AssociatedObject.Text = MaxValue.ToString(CultureInfo.InvariantCulture);
                }

                // Re-parses because the text may just have been replaced; for example, "0" becomes
                // "1" with MinValue 1.
                if (int.Parse(AssociatedObject.Text, CultureInfo.InvariantCulture) < MinValue)
                {
                    AssociatedObject.Text = MinValue.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        public void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            // Cancels every paste whatever the clipboard holds, so pasted text never reaches the
            // box.
            e.CancelCommand();
        }

        private void LostFocus(object sender, RoutedEventArgs e)
        {
            if (AssociatedObject.Text == string.Empty)
            {
                // TryParse uses the current culture and the default integer style, so surrounding
                // spaces are allowed: " 7 " yields 7, while null or non-numeric text fails.
                bool result = int.TryParse(DefaultValue, out int defaultValue);

                if (string.IsNullOrEmpty(DefaultValue) || !result)
                {
                    // Falls back to MinValue when DefaultValue is missing or not an integer.
                    AssociatedObject.Text = MinValue.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    AssociatedObject.Text = defaultValue.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        #endregion
    }
}
