namespace Umbrella.PF.Protocol.Phoenix.Phoenix
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using Umbrella.Common.Data.Result;
    using Umbrella.Common.Util;

    /// <summary>
    /// Sends a certificate job (create a CSR, install a certificate, create a self-signed
    /// certificate) to the device's web API; the answer is JSON with a "status" and a "body".
    /// </summary>
    public class CertJobByPhoenix : PhoenixClientBase
    {
        public CertJobByPhoenix(string username, string password)
            : base(username, password, "POST", true)
        {
        }

        public async Task<(string, HttpStatusCode)> SendCertJobJsonAsync(string json, string address, CertJobType certJobType)
        {
            try
            {
                // Every type not listed, InstallCert included, goes to install_cert.
                string job = certJobType switch
                {
                    CertJobType.CreateCsr => "create_csr",
                    CertJobType.CreateSelfSignedCert => "create_self_signed_cert",
                    _ => "install_cert",
                };
                string strUri = IpUtil.GetUrl(address, "phoenix/pki/certjob/" + job, null);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                using (HttpResponseMessage response = await HttpClient.PostAsync(strUri, content).ConfigureAwait(false))
                {
                    // The body is read before the status is looked at, so an error answer comes
                    // back with its text.
                    string message = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    this.Log($"Response : {response.StatusCode}");
                    return (message, response.StatusCode);
                }
            }
            catch (Exception ex)
            {
                this.Log(string.Format("Exception : {0}", ex));
                // An exception comes back as InternalServerError with a null message, and the null
                // is what sets it apart from a real 500 answer.
                return (null, HttpStatusCode.InternalServerError);
            }
        }
    }
}
