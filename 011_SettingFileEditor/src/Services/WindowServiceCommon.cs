/*
 * Static helpers that show single-OK message boxes titled with EDITOR_TITLE. They differ only in
 * the message type: caution, information or complete. DialogStatus holds the strings that save
 * dialogs report as their SelectedStatus.
 */
using SettingFileEditor.Properties;
using UmbrellaUIModules.Common.Services;

namespace SettingFileEditor.Services
{
    public static class WindowServiceCommon
    {
        /// <summary>
        /// The answers of the save dialogs (their SelectedStatus).
        /// </summary>
        public static class DialogStatus
        {
            /// <summary>
            /// Callers compare a dialog's SelectedStatus against these exact strings.
            /// </summary>
            public const string Save = "Save", NoSave = "NoSave", Cancel = "Cancel";
        }

        public static void ShowErrorMessage(string message)
        {
            // Each call creates its own MessageBoxService, so no state is kept between messages.
            new MessageBoxService().ShowMessage(
                Resources.EDITOR_TITLE,
                message,
                MessageType.Caution,
                ButtonType.OK);
        }

        public static void ShowInformationMessage(string message)
        {
            new MessageBoxService().ShowMessage(
                Resources.EDITOR_TITLE,
                message,
                MessageType.Information,
                ButtonType.OK);
        }

        public static void ShowCompleteMessage(string message)
        {
            new MessageBoxService().ShowMessage(
                Resources.EDITOR_TITLE,
                message,
                MessageType.Complete,
                ButtonType.OK);
        }
    }
}
