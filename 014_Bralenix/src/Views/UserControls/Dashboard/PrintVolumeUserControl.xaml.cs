using System.Windows;
using System.Windows.Controls;

namespace Bralenix.Views.UserControls.Dashboard
{
    /// <summary>
    /// PrintVolumeUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class PrintVolumeUserControl : UserControl
    {
        #region コンストラクタ
        public PrintVolumeUserControl()
        {
            // ProgressImage and LoadingArc stay null until InitializeComponent runs, so any code
            // using them must come after it.
            InitializeComponent();
        }
        #endregion
    }
}
