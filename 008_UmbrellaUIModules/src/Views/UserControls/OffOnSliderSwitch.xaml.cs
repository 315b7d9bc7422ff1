/*
 * Code-behind for a XAML slider switch whose constructor only loads the markup through
 * InitializeComponent.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace UmbrellaUIModules.Views.UserControls
{
    /// <summary>
    /// OffOnSliderSwitch.xaml の相互作用ロジック
    /// </summary>
    public partial class OffOnSliderSwitch
    {
        public OffOnSliderSwitch()
        {
            this.InitializeComponent();
        }
    }
}
