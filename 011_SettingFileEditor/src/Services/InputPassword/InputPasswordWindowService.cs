/*
 * Shows the password entry window modally through DialogServiceCommon and wraps the outcome.
 * Anything but a true dialog result gives a failed ResultInfo; true gives the view model's
 * password value.
 */
using SettingFileEditor.Models;
using SettingFileEditor.ViewModels;
using SettingFileEditor.Views;
using System.Windows;

namespace SettingFileEditor.Services.InputPassword
{
    public class InputPasswordWindowService : DialogServiceCommon
    {
        public InputPasswordWindowService(Window ownerWindow = null) : base(ownerWindow) { }

        /// <summary>
        /// Adminパスワード入力ウィンドウを表示する
        /// </summary>
        /// <param name="password">初期値</param>
        /// <param name="isPasswordVisible">パスワード表示するかどうか true:表示 false:非表示</param>
        /// <returns></returns>
        public ResultInfo<string> Show(string password = null, bool isPasswordVisible = false, bool isAllowEmpty = true, Window owner = null, bool isCheck = false)
        {
            // The view model receives the initial password, whether it is shown in clear text, and
            // whether an empty value is accepted.
            InputPasswordWindowViewModel viewModel = new InputPasswordWindowViewModel(password, isPasswordVisible, isAllowEmpty);

            InputPasswordWindow window = new InputPasswordWindow()
            {
                DataContext = viewModel
            };

            // A false or null result, as from cancelling or closing the window, is treated as
            // failure.
            if (ShowDialog(window) != true)
            {
                return ResultInfo<string>.CreateFail();
            }

            return ResultInfo<string>.CreateSuccess(viewModel.Password.Value);
        }
    }
}
