/*
 * Dialog that loads its markup and removes its icon once the native window exists. Its button sets
 * DialogResult to true before closing, so ShowDialog returns true, while closing it any other way
 * makes ShowDialog return false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using UmbrellaUIModules.Views.Helper;

namespace SettingFileEditor.Views
{
    /// <summary>
    /// InputPasswordWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class InputPasswordWindow
    {
        public InputPasswordWindow()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            IconHelper.RemoveIcon(this);
        }
    }
}
