/*
 * Code-behind for a loading indicator user control; the constructor only loads its XAML-defined
 * content.
 */
using System.Windows.Controls;

namespace MassDeploymentTool.Views.UserControls
{
    /// <summary>
    /// 読み込み中のインジケータです。
    /// </summary>
    public partial class Indicator2 : UserControl
    {
        /// <summary>
        /// Indicator2クラスを初期化します。
        /// </summary>
        public Indicator2()
        {
            this.InitializeComponent();
        }
    }
}
