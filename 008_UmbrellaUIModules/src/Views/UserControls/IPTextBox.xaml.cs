/*
 * Edits an IPv4 address as four segment text boxes bound two-way to the IPAddress dependency
 * property. PreviewKeyDown blocks any key except digits, navigation and a few shortcuts, and moves
 * focus between segments on full segments, arrows, period or backspace. TextBoxBase_OnTextChanged
 * clamps one segment to 0–255, rebuilds the dotted string from all four segments and writes
 * IPAddress. IPAddressChanged writes the octets back into the segments. The shared
 * _suppressAddressUpdate flag stops these two paths from triggering each other in a loop, and
 * pasting a full address sets IPAddress directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using UmbrellaUIModules.Models;

namespace UmbrellaUIModules.Views.UserControls
{
    /// <summary>
    /// IPTextBox.xaml の相互作用ロジック
    /// </summary>
    public partial class IPTextBox
    {
        public IPTextBox()
        {
            InitializeComponent();

            // The order must match address byte order, because IPAddressChanged writes byte i into
            // _segments[i] and ignores changes until all four boxes are in the list.
            this._segments.Add(FirstSegment);
            this._segments.Add(SecondSegment);
            this._segments.Add(ThirdSegment);
            this._segments.Add(LastSegment);

            // Keyboard focus events are routed, so these fire when focus enters or leaves any
            // segment, not only the control itself.
            GotKeyboardFocus += (s, e) => IsIPTextBoxFocused = true;
            LostKeyboardFocus += (s, e) => IsIPTextBoxFocused = false;

            // ユーザがTab等でフォーカス移動した場合は何もせず、
            // ソースからフォーカス_で移動した場合のみ、IPアドレス設定エリアの先頭にフォーカスを当てる
            Loaded += (s, e) =>
            {
                if (IsEnabled)
                {
                    // Deferred to ContextIdle so the focus call runs after loading work queued at
                    // higher dispatcher priorities.
                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                    {
                        if (IsIPTextBoxFocusable)
                        {
                            FirstSegment.Focus();
                        }
                    }));
                }
            };
        }

        /// <summary>
        /// Registered as attached but used through the instance wrapper, and kept up to date by the
        /// focus handlers in the constructor.
        /// </summary>
        public static readonly DependencyProperty IsIPTextBoxFocusedProperty =
            DependencyProperty.RegisterAttached("IsIPTextBoxFocused", typeof(bool), typeof(IPTextBox), new UIPropertyMetadata(false));

        public bool IsIPTextBoxFocused
        {
            get { return (bool)GetValue(IsIPTextBoxFocusedProperty); }
            set { SetValue(IsIPTextBoxFocusedProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so the control only grabs focus on load or enable when a consumer
        /// sets this to true.
        /// </summary>
        public static readonly DependencyProperty IsIPTextBoxFocusableProperty =
            DependencyProperty.RegisterAttached("IsIPTextBoxFocusable", typeof(bool), typeof(IPTextBox), new UIPropertyMetadata(false));

        public bool IsIPTextBoxFocusable
        {
            get { return (bool)GetValue(IsIPTextBoxFocusableProperty); }
            set { SetValue(IsIPTextBoxFocusableProperty, value); }
        }

        /// <summary>
        /// プロパティ :  標準IPアドレス
        /// </summary>
        public static readonly DependencyProperty IPAddressProperty = DependencyProperty.Register(
            "IPAddress", typeof(IPAddress), typeof(IPTextBox),
            new FrameworkPropertyMetadata(null, IPAddressChanged) { BindsTwoWayByDefault = true }
        );

        private readonly List<System.Windows.Controls.TextBox> _segments = new List<TextBox>();

        private static void IPAddressChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Changes arriving before the constructor has added all four segments, such as during
            // InitializeComponent, are ignored.
            if (!(dependencyObject is IPTextBox ipTextBox) || ipTextBox._segments?.Count < 4)
            {
                return;
            }

            // True when the change came from TextBoxBase_OnTextChanged, so the user's text is not
            // rewritten with its own parsed value.
            if (ipTextBox._suppressAddressUpdate)
            {
                return;
            }

            try
            {
                // Setting the flag here makes the TextChanged events raised by the segment writes
                // below return early, so they do not rebuild IPAddress halfway through.
                ipTextBox._suppressAddressUpdate = true;
                if (!(e.NewValue is IPAddress ipAddress))
                {
                    return;
                }

                (from s in ipAddress.GetAddressBytes()
                    select (s.ToString(CultureInfo.InvariantCulture))).Select((t, i) => new
                {
                    Index = i,
                    Data = t
                })
                .ToList()
                .ForEach(d => ipTextBox._segments[d.Index].Text = d.Data);
            }
            finally
            {
                // Cleared in finally, so neither the null early return nor an exception leaves
                // later text edits permanently ignored.
                ipTextBox._suppressAddressUpdate = false;
            }
        }

        public IPAddress IPAddress
        {
            get { return (IPAddress)GetValue(IPAddressProperty); }
            set { SetValue(IPAddressProperty, value); }
        }

        // *  *  *  *  *  *  *  *  *  *  *  *  *  *  *  *  *  *  *  *  *  *  *  *  *  *  *  *  *  *  *  *  *
        #region ◆各テキストボックス用のイベントハンドラ

        private static readonly List<Key> DigitKeys = new List<Key>()
        {
            Key.D0, Key.D1, Key.D2, Key.D3, Key.D4, Key.D5, Key.D6, Key.D7, Key.D8, Key.D9,
            Key.NumPad0, Key.NumPad1, Key.NumPad2, Key.NumPad3, Key.NumPad4,
            Key.NumPad5, Key.NumPad6, Key.NumPad7, Key.NumPad8, Key.NumPad8, Key.NumPad9
        };

        /// <summary>
        /// Only the arrow keys are used for moving between segments. Tab is passed through
        /// unhandled in OtherAllowedKeys.
        /// </summary>
        private static readonly List<Key> MoveForwardKeys = new List<Key>() { Key.Right };
        private static readonly List<Key> MoveBackwardKeys = new List<Key>() { Key.Left };
        private static readonly List<Key> OtherAllowedKeys = new List<Key>() { Key.Tab, Key.Delete, Key.Return };
        /// <summary>
        /// Re-entrancy guard shared by IPAddressChanged and TextBoxBase_OnTextChanged. While it is
        /// true, text changes don't recompute IPAddress and address changes don't rewrite the text.
        /// </summary>
        private bool _suppressAddressUpdate { get; set; }

        /// <summary>
        /// Runs before the focused segment sees the key. Setting e.Handled keeps the key from the
        /// TextBox, so letters and symbols never enter a segment.
        /// </summary>
        private void UIElement_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (DigitKeys.Contains(e.Key))
            {
                // A digit pressed in a segment that already holds three characters, with the caret
                // at the end and no selection, is swallowed, and HandleDigitPress then moves focus
                // to the next segment.
                e.Handled = ShouldCancelDigitKeyPress();
                HandleDigitPress();
            }
            else if (MoveBackwardKeys.Contains(e.Key))
            {
                // Left at caret 0 with no selection is cancelled, and focus jumps to the end of
                // the previous segment instead.
                e.Handled = ShouldCancelBackwardKeyPress();
                HandleBackwardKeyPress();
            }
            else if (MoveForwardKeys.Contains(e.Key))
            {
                // Right at the end of the text is cancelled, and focus moves to the next segment
                // when the caret equals the text length.
                e.Handled = ShouldCancelForwardKeyPress();
                HandleForwardKeyPress();
            }
            else if (e.Key == Key.Back)
            {
                // Backspace is never marked handled. At caret 0 with no selection it only moves
                // focus to the previous segment.
                HandleBackspaceKeyPress();
            }
            else if (e.Key == Key.OemPeriod || e.Key == Key.Decimal)
            {
                // Period and the numpad decimal never reach the text. They only act as a jump to
                // the next segment.
                e.Handled = true;
                HandlePeriodKeyPress();
            }
            else
            {
                e.Handled = !AreOtherAllowedKeysPressed(e);
            }
        }

        /// <summary>
        /// Allows copy, paste, select-all and cut with Control held, plus Tab, Delete and Return.
        /// HasFlag means an extra modifier such as Shift does not block the shortcut.
        /// </summary>
        private bool AreOtherAllowedKeysPressed(KeyEventArgs e)
        {
            return ((e.Key == Key.C && e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control)) ||
                    (e.Key == Key.V && e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control)) ||
                    (e.Key == Key.A && e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control)) ||
                    (e.Key == Key.X && e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control)) ||
                    (OtherAllowedKeys.Contains(e.Key)));
        }

        /// <summary>
        /// Uses the same test as ShouldCancelDigitKeyPress and runs right after it, so focus moves
        /// only when the digit was swallowed.
        /// </summary>
        private void HandleDigitPress()
        {
            if (FocusManager.GetFocusedElement(this) is TextBox currentTextBox
                && currentTextBox.Text.Length == 3
                && currentTextBox.CaretIndex == 3
                && currentTextBox.SelectedText.Length == 0)
            {
                MoveFocusToNextSegment(currentTextBox);
            }
        }

        private bool ShouldCancelDigitKeyPress()
        {
            return FocusManager.GetFocusedElement(this) is TextBox currentTextBox
                && currentTextBox.Text.Length == 3
                && currentTextBox.CaretIndex == 3
                && currentTextBox.SelectedText.Length == 0;
        }

        /// <summary>
        /// Normalises the edited segment, then rebuilds the whole address from all four segments
        /// and writes IPAddress.
        /// </summary>
        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Returns when the text was written by IPAddressChanged or by this handler's own
            // clamping below, so those writes do not feed back.
            if (_suppressAddressUpdate)
            {
                return;
            }

            _suppressAddressUpdate = true;

            var textbox = sender as TextBox;
            // Text that fails int parsing is not clamped but cleared later. This includes empty
            // text and a pasted digit string too long for int, such as "99999999999", and
            // GetIPAddressNum reads it as 0 meanwhile.
            if (textbox != null && int.TryParse(textbox.Text, out int part))
            {
                // 数値は、255以下・0以上の値にする
                if (part > 255)
                {
                    textbox.Text = "255";
                    // Puts the caret after the clamped value, so further typing continues at the
                    // end and "300" becomes "255|".
                    textbox.Select(textbox.Text.Length, 0);
                }
                else if (part < 0)
                {
                    textbox.Text = "0";
                    textbox.Select(textbox.Text.Length, 0);
                }
            }
            else
            {
                // Deferred so the clearing happens after the current change completes. That
                // clearing raises TextChanged again, which re-runs this handler with the flag off.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    if (textbox != null)
                    {
                        textbox.Text = "";
                    }
                }));
            }

            _suppressAddressUpdate = true;

            // Blank or unparsable segments count as 0, so the string always has four parts. For
            // example, "192", "168", "" and "1" give 192.168.0.1.
            string ipString =
                GetIPAddressNum(FirstSegment) + "." +
                GetIPAddressNum(SecondSegment) + "." +
                GetIPAddressNum(ThirdSegment) + "." +
                GetIPAddressNum(LastSegment);

            // The flag is still set here, so if IPAddressChanged runs it returns at once and the
            // segments keep texts such as "007" rather than being rewritten as "7".
            IPAddress = IPAddressHelper.ToIPAddress(ipString);
            _suppressAddressUpdate = false;

            // テキスト（見た目）描画完了後、次のセグメントにフォーカスを当てる
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                // Runs after the text is rendered. A segment that now holds three characters with
                // the caret at the end hands focus on, so typing 192168 fills two segments in a
                // row.
                var currentTextBox = FocusManager.GetFocusedElement(this) as TextBox;
                if (currentTextBox != null
                    && currentTextBox.Text.Length == 3
                    && currentTextBox.CaretIndex == 3)
                {
                    MoveFocusToNextSegment(currentTextBox);
                }
            }));
        }

        /// <summary>
        /// Turns a segment into a decimal string. Empty or non-int text gives "0", and parsing
        /// drops leading zeros, so "010" becomes "10".
        /// </summary>
        private string GetIPAddressNum(TextBox textbox)
        {
            if (string.IsNullOrEmpty(textbox?.Text))
            {
                return "0";
            }
            else
            {
                return (int.TryParse(textbox.Text, out int showNumber)
                        ? showNumber.ToString(CultureInfo.InvariantCulture)
                        : "0");
            }
        }

        private bool ShouldCancelBackwardKeyPress()
        {
            return (FocusManager.GetFocusedElement(this) is TextBox currentTextBox
                && currentTextBox.CaretIndex == 0 && currentTextBox.SelectedText.Length == 0);
        }

        /// <summary>
        /// Uses the same test as HandleBackwardKeyPress. With a selection present, the key deletes
        /// the selection instead of leaving the segment.
        /// </summary>
        private void HandleBackspaceKeyPress()
        {
            if (FocusManager.GetFocusedElement(this) is TextBox currentTextBox
                && currentTextBox.CaretIndex == 0 && currentTextBox.SelectedText.Length == 0)
            {
                MoveFocusToPreviousSegment(currentTextBox);
            }
        }

        private void HandleBackwardKeyPress()
        {
            if (FocusManager.GetFocusedElement(this) is TextBox currentTextBox
                && currentTextBox.CaretIndex == 0 && currentTextBox.SelectedText.Length == 0)
            {
                MoveFocusToPreviousSegment(currentTextBox);
            }
        }

        /// <summary>
        /// Returns false when focus is not on a TextBox inside this control, letting the key
        /// through.
        /// </summary>
        private bool ShouldCancelForwardKeyPress()
        {
            if (!(FocusManager.GetFocusedElement(this) is TextBox currentTextBox))
            {
                return false;
            }

            return (currentTextBox.CaretIndex == 3 || currentTextBox.CaretIndex == currentTextBox.Text.Length);
        }

        private void HandleForwardKeyPress()
        {
            if (FocusManager.GetFocusedElement(this) is TextBox currentTextBox
                && currentTextBox.CaretIndex == currentTextBox.Text.Length)
            {
                MoveFocusToNextSegment(currentTextBox);
            }
        }
        /// <summary>
        /// An empty segment ignores the period, so an octet cannot be skipped by pressing the
        /// period alone.
        /// </summary>
        private void HandlePeriodKeyPress()
        {
            if (FocusManager.GetFocusedElement(this) is TextBox currentTextBox
                && (currentTextBox.Text.Length > 0 && currentTextBox.CaretIndex == currentTextBox.Text.Length))
            {
                MoveFocusToNextSegment(currentTextBox);
            }
        }

        /// <summary>
        /// Does nothing on the first segment, so Left or Backspace at its start stays inside the
        /// control. The move follows tab order rather than _segments, so the four boxes must be
        /// adjacent in tab order.
        /// </summary>
        private void MoveFocusToPreviousSegment(TextBox currentTextBox)
        {
            if (currentTextBox != FirstSegment)
            {
                int currentSegment = this._segments.FindIndex(box => box == currentTextBox);
                currentTextBox.SelectionLength = 0;
                currentTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            }
        }

        /// <summary>
        /// Does nothing on the last segment, so the control never pushes focus out on its own.
        /// </summary>
        private void MoveFocusToNextSegment(TextBox currentTextBox)
        {
            if (currentTextBox != LastSegment)
            {
                currentTextBox.SelectionLength = 0;
                currentTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void DataObject_OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                e.CancelCommand();
            }
            else
            {
                string text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
                if (IPAddressHelper.IsIpAddress(text))
                {
                    e.CancelCommand();
                    IPAddress = IPAddressHelper.ToIPAddress(text);
                }
                else if (!IsIntegerString(text))
                {
                    e.CancelCommand();
                }
            }
        }

        /// <summary>
        /// Becoming enabled re-applies the same deferred first-segment focus as Loaded when
        /// IsIPTextBoxFocusable is true. Disabling does nothing.
        /// </summary>
        private void IPTextBox_OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool isEnabled && isEnabled == true)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    if (IsIPTextBoxFocusable)
                    {
                        FirstSegment.Focus();
                    }
                }));
            }
        }

        /// <summary>
        /// Accepts only non-empty digit runs. \d also matches non-ASCII decimal digits, which
        /// int.TryParse later rejects, so TextChanged clears them.
        /// </summary>
        private bool IsIntegerString(string text)
        {
            return Regex.IsMatch(text, @"^\d+$");
        }
        #endregion
    }
}
