/*
 * Post-processes certificate-management callback results. One method collapses the results of a
 * machine when both certificate types report that no certificate is required. The other derives a
 * summary Result from a result's messages.
 */
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Data.Result;

namespace Umbrella.Common.Util
{
    public static class ManageCertificateResultHelper
    {
        public static void ModifyNoRequiredCertificateResults(List<UmbrellaCallbackResult> results)
        {
            results.GroupBy(x => x.MachineId).ForEach(group =>
            {
                var caResult = group.SelectMany(x => x.ManageCertResultMessage).Where(x => x.Type == CertificateType.Ca).ToList();
                var devResult = group.SelectMany(x => x.ManageCertResultMessage).Where(x => x.Type == CertificateType.Dev).ToList();
                // Messages are pooled across all results of the machine, and the collapse applies
                // only when there is exactly one CA message and one Dev message and both say no
                // certificate is required.
                var hasCaNoRequired = caResult.Count == 1 && caResult.First().Result == CallbackResult.ManageCertificateNoRequiredCertificate;
                var hasDevNoRequired = devResult.Count == 1 && devResult.First().Result == CallbackResult.ManageCertificateNoRequiredCertificate;
                if (hasCaNoRequired && hasDevNoRequired)
                {
                    // Removes the machine's results whose first message is CA or Dev and adds one
                    // summary result with Attention status and a single no-required message. A
                    // machine that had separate CA and Dev results ends up with one.
                    results.RemoveAll(x => x.MachineId == group.Key && x.ManageCertResultMessage.FirstOrDefault()?.Type == CertificateType.Ca);
                    results.RemoveAll(x => x.MachineId == group.Key && x.ManageCertResultMessage.FirstOrDefault()?.Type == CertificateType.Dev);
                    results.Add(new UmbrellaCallbackResult()
                    {
                        MachineId = group.Key,
                        Result = CallbackResult.ManageCertificateSummaryAttention,
                        ManageCertResultMessage = new List<ManageCertResultMessage>()
                        {
                            new ManageCertResultMessage() { Result = CallbackResult.ManageCertificateNoRequiredCertificate }
                        }
                    });
                }
            });
        }

        public static void SetManageCertificateSummaryStatus(UmbrellaCallbackResult callbackResult)
        {
            // Any message outside complete, attention, not-supported and no-required makes the
            // summary an error. Otherwise any attention or no-required message makes it attention.
            // If neither applies, including an empty message list, Result is left unchanged.
            if (callbackResult.ManageCertResultMessage.Any(x => x.Result != CallbackResult.ManageCertificateComplete
                                                                && x.Result != CallbackResult.ManageCertificateAttention
                                                                && x.Result != CallbackResult.NotSupported
                                                                && x.Result != CallbackResult.ManageCertificateNoRequiredCertificate))
            {
                callbackResult.Result = CallbackResult.ManageCertificateSummaryError;
            }
            else if (callbackResult.ManageCertResultMessage.Any(x => x.Result == CallbackResult.ManageCertificateAttention
                                                                        || x.Result == CallbackResult.ManageCertificateNoRequiredCertificate))
            {
                callbackResult.Result = CallbackResult.ManageCertificateSummaryAttention;
            }
        }
    }
}
