/*
 * User control with no code of its own beyond loading its XAML markup in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace SettingFileEditor.Views.UserControls
{
    /// <summary>
    /// Indicator2.xaml の相互作用ロジック
    /// </summary>
    public partial class Indicator2 : UserControl
    {
        public Indicator2()
        {
            InitializeComponent();
        }
    }
}
