/*
 * Code-behind that only builds the control from its XAML markup.
 */
namespace Bralenix.Views.UserControls.AutomationFlow;

/// <summary>
/// AddToGroupTabUserControl.xaml の相互作用ロジック
/// </summary>
public partial class AddToGroupTabUserControl
{
    public AddToGroupTabUserControl()
    {
        // Must run first; named XAML elements are unset before it.
        InitializeComponent();
    }
}
