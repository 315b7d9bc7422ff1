/*
 * An integer entry box with up and down buttons keeps a two-way-bound CurrentNum between MinNum
 * and MaxNum, which are 1 and 255 unless set. Property changes, button clicks, parsed text and
 * focus loss all go through SetCurrentNum, which clamps the value and writes it back into the text
 * box.
 */
using System.Windows;
using System.Windows.Controls;

namespace Bralenix.Views.UserControls
{
    /// <summary>
    /// IntegerTextBoxUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class IntegerTextBoxUserControl : UserControl
    {
        /// <summary>
        /// Edits flow back to the bound source by default, and values assigned from outside are
        /// clamped through OnCurrentNumChanged.
        /// </summary>
        public static readonly DependencyProperty CurrentNumProperty =
            DependencyProperty.Register(
                nameof(CurrentNum),
                typeof(int),
                typeof(IntegerTextBoxUserControl),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnCurrentNumChanged));

        public int CurrentNum
        {
            get { return (int)GetValue(CurrentNumProperty); }
            set { SetValue(CurrentNumProperty, value); }
        }

        private static void OnCurrentNumChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            (obj as IntegerTextBoxUserControl)?.SetCurrentNum((int)e.NewValue);
        }

        public static readonly DependencyProperty MaxNumProperty =
            DependencyProperty.Register(
                nameof(MaxNum),
                typeof(int),
                typeof(IntegerTextBoxUserControl),
                new FrameworkPropertyMetadata(255));

        public int MaxNum
        {
            get { return (int)GetValue(MaxNumProperty); }
            set { SetValue(MaxNumProperty, value); }
        }

        public static readonly DependencyProperty MinNumProperty =
            DependencyProperty.Register(
                nameof(MinNum),
                typeof(int),
                typeof(IntegerTextBoxUserControl),
                new FrameworkPropertyMetadata(1));

        public int MinNum
        {
            get { return (int)GetValue(MinNumProperty); }
            set { SetValue(MinNumProperty, value); }
        }

        public IntegerTextBoxUserControl()
        {
            InitializeComponent();
            TextBox.LostFocus += TextBoxInt_LostFocus;
        }

        private void TextBoxInt_LostFocus(object sender, RoutedEventArgs e)
        {
            int res;
            // Text that does not parse, such as empty text or a lone minus sign, falls back to
            // MinNum, so "abc" with MinNum 1 becomes 1.
            SetCurrentNum(int.TryParse(TextBox.Text, out res) ? res : MinNum);
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            // At the lower bound the step is undone by clamping: CurrentNum 1 with MinNum 1 gives
            // 0, which SetCurrentNum returns to 1.
            SetCurrentNum(CurrentNum - 1);
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            SetCurrentNum(CurrentNum + 1);
        }

        private void TextBoxInt_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 定められた値をTextBoxのテキストに代入する
            int res;
            // Empty or non-numeric text, including a lone minus sign, is kept while typing and
            // resets to MinNum when the box loses focus.
            if (!int.TryParse(TextBox.Text, out res))
            {
                return;
            }

            // A value below MinNum may still be the start of a valid number, so it is clamped on focus loss.
            if (res < MinNum)
                return;

            // Values above MaxNum are clamped at once, so text 300 with MaxNum 255 is replaced by
            // 255.
            SetCurrentNum(res);
        }

        public void SetCurrentNum(int num)
        {
            // Setting CurrentNum re-enters this method through the change callback with the
            // already-clamped value, and because the stored value then stays the same, no further
            // callback fires and the recursion stops.
            if (num < MinNum)
                CurrentNum = MinNum;
            else if (num > MaxNum)
                CurrentNum = MaxNum;
            else
                CurrentNum = num;

            // Rewriting the text replaces whatever was typed with the clamped number.
            TextBox.Text = CurrentNum.ToString();
        }
    }
}
