/*
 * Bundles the four texts a progress dialog shows for one operation: the processing message, the
 * working status, and the success and failure messages. Four shared presets cover sending, backing
 * up, applying and activating settings.
 */
using MassDeploymentTool.Properties;

namespace MassDeploymentTool.Models
{
    public class ProgressMessages
    {
        public string ProcessingMessage { get; }
        public string StatusWorking { get; }
        public string SuccessMessage { get; }
        public string FailedMessage { get; }
        /// <summary>
        /// Arguments are stored as given, in the order processing, working status, success,
        /// failure; none is checked for null.
        /// </summary>
        public ProgressMessages(string processingMessage, string statusWorking, string successMessage, string failedMessage)
        {
            ProcessingMessage = processingMessage;
            StatusWorking = statusWorking;
            SuccessMessage = successMessage;
            FailedMessage = failedMessage;
        }

        /// <summary>
        /// Static readonly presets read their resource strings when the class is first initialized,
        /// so a later change of UI culture does not update them.
        /// </summary>
        public static readonly ProgressMessages ForSend = new(Resources.SEND_SETTING_PROCESSING_MESSAGE,
            Resources.SEND_SETTING_APPLYING_STATUS_WORKING, Resources.SEND_SETTING_SUCCESS_MESSAGE,
            Resources.SEND_SETTING_FAILED_MESSAGE);

        public static readonly ProgressMessages ForBackup = new(Resources.BACKUP_SETTING_PROCESSING_MESSAGE,
            Resources.BACKUP_SETTING_APPLYING_STATUS_WORKING, Resources.BACKUP_SETTING_SUCCESS_MESSAGE,
            Resources.BACKUP_SETTING_FAILED_MESSAGE);

        public static readonly ProgressMessages ForApply = new(Resources.APPLY_SETTING_PROCESSING_MESSAGE,
            Resources.APPLY_SETTING_APPLYING_STATUS_WORKING, Resources.APPLY_SETTING_SUCCESS_MESSAGE,
            Resources.APPLY_SETTING_FAILED_MESSAGE);

        public static readonly ProgressMessages ForActivate = new(Resources.ACTIVATE_SETTING_PROCESSING_MESSAGE,
            Resources.ACTIVATE_SETTING_APPLYING_STATUS_WORKING, Resources.ACTIVATE_SETTING_SUCCESS_MESSAGE,
            Resources.ACTIVATE_SETTING_FAILED_MESSAGE);
    }
}
