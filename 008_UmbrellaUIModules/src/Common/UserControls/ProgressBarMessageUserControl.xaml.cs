/*
 * User control that shows a message together with a progress percentage. Message is only stored. A
 * change to ProgressPercentValue writes the value, followed by "%", into ProgressPercentTextBlock.
 */
using System.Globalization;
using System.Windows;

namespace UmbrellaUIModules.Common.UserControls;

/// <summary>
/// Interaction logic for ProgressBarMessageUserControl.xaml
/// </summary>
public partial class ProgressBarMessageUserControl
{
    public static readonly DependencyProperty MessageProperty =
        DependencyProperty.Register(nameof(Message), typeof(string), typeof(ProgressBarMessageUserControl), new FrameworkPropertyMetadata(string.Empty));

    public string Message
    {
        get
        {
            return (string)GetValue(MessageProperty);
        }
        set
        {
            SetValue(MessageProperty, value);
        }
    }

    /// <summary>
    /// Defaults to 0. Since the callback fires only on change, the default value alone never writes
    /// any text.
    /// </summary>
    public static readonly DependencyProperty ProgressPercentValueProperty =
        DependencyProperty.Register(nameof(ProgressPercentValue), typeof(int), typeof(ProgressBarMessageUserControl), new FrameworkPropertyMetadata(0, OnProgressPercentValueChanged));



    public int ProgressPercentValue
    {
        get
        {
            return (int)GetValue(ProgressPercentValueProperty);
        }
        set
        {
            SetValue(ProgressPercentValueProperty, value);
        }
    }

    public ProgressBarMessageUserControl()
    {
        InitializeComponent();
    }

    private static void OnProgressPercentValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        if (obj is not ProgressBarMessageUserControl control) return;
        var newValue = (int)e.NewValue;
        // Invariant formatting keeps the digits the same in every locale. No clamping is applied,
        // so 42 shows "42%", 150 shows "150%" and -5 shows "-5%".
        control.ProgressPercentTextBlock.Text = newValue.ToString(CultureInfo.InvariantCulture) + "%";
    }
}
