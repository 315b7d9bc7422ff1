/*
 * Holds the outcome of a device list export: a status for the file copy and, for email, an overall
 * status paired with per-address SMTP results. Both start at Initial, which they keep when a
 * channel is not selected or not reached.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Umbrella.PF.Protocol.Smtp;
using SmtpWrapperResult = Umbrella.PF.Protocol.Smtp.SmtpWrapperResult;

namespace Umbrella.PF.Control.DeviceListExport
{
    /// <summary>
    /// Device list export result class.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "stNo reason")]
    public class DeviceListExportResult
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceListExportResult()
        {
            this.FileSaveResult = DeviceListExportStatus.Initial;
            // The dictionary starts empty rather than null, so the per-address results can be
            // enumerated even when no email was sent.
            this.EmailResult = (DeviceListExportStatus.Initial, new Dictionary<string, SmtpWrapperResult>());
        }

        #region Fields
        /// <summary>
        /// File save result
        /// </summary>
        public DeviceListExportStatus FileSaveResult;

        /// <summary>
        /// Email send result
        /// </summary>
        public (DeviceListExportStatus, Dictionary<string, SmtpWrapperResult>) EmailResult;
        #endregion
    }
}
