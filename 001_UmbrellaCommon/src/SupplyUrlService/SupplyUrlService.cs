using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Util.Http;
using Logger = Umbrella.Common.Log.Logger;

namespace Umbrella.Common.SupplyUrlService
{
    /// <summary>
    /// Supply URL service
    /// </summary>
    public static class SupplyUrlService
    {
        /// <summary>
        /// URL for an online shop check
        /// </summary>
        private static readonly string CheckUrl = (System.Configuration.ConfigurationManager.AppSettings["UpdateServerUrl"] ?? "http://update.vendor.example/").TrimEnd('/') + "/Genuine/Redirect/urlcheck.aspx";

        /// <summary>
        /// URL for an online shop
        /// </summary>
        private static readonly string ShopUrl = (System.Configuration.ConfigurationManager.AppSettings["UpdateServerUrl"] ?? "http://update.vendor.example/").TrimEnd('/') + "/Genuine/Redirect/index.aspx";

        /// <summary>
        /// Format of HTTP GET parameter
        /// </summary>
        private const string QueryFormat = "?model={0}&country={1}&gengo={2}&site={3}";

        /// <summary>
        /// Timeout for HTTP request
        /// </summary>
        private const double CheckRequestTimeout = 30 * 1000;

        /// <summary>
        /// Values for site type
        /// </summary>
        private enum SiteType
        {
            /// <summary>
            /// Online shop
            /// </summary>
            OnlineShop = 0,

            /// <summary>
            /// Enlightenment site
            /// </summary>
            EnlightenmentSite = 1,
        }

        /// <summary>
        /// Check if the model name contains "series" or not, and remove "series" string if contained.
        /// </summary>
        /// <param name="srcModelName">model name</param>
        /// <returns>model name with "series" removed</returns>
        private static string RemoveSeriesStringFromModelName(string srcModelName)
        {
            string destModelName = srcModelName;
            // Upper-casing both sides matches the IgnoreCase replace. Every " series" is removed
            // together with its leading space, so "AB-1 Series" becomes "AB-1". A name with
            // "series" but no space before it is left unchanged.
            if (srcModelName.ToUpper().Contains(" series".ToUpper()))
            {
                destModelName = Regex.Replace(
                        srcModelName, " series", string.Empty, RegexOptions.IgnoreCase);
            }

            return destModelName;
        }

        /// <summary>
        /// Update the online shop existence information
        /// </summary>
        /// <param name="devList">locally discovered devices</param>
        /// <param name="proxy">use if you need connection over proxy; otherwise, use Null.</param>
        /// <param name="currentRegionAndLanguage">current region and language</param>
        /// <returns>a tuple of Whether device information is updated or not, and device information</returns>
        public static async Task<(bool, List<DeviceData>)> UpdateSupplyUrlInfoOnDeviceData(
            List<DeviceData> devList, IWebProxy proxy, string currentRegionAndLanguage)
        {
            // Devices whose stored region/language differs from the current one (including null)
            // are checked again; the others keep their data.
            List<DeviceData> targetDevList;
            List<DeviceData> notTargerDevList;

            try
            {
                targetDevList = new List<DeviceData>();
                notTargerDevList = new List<DeviceData>();
                var isUpdate = false;

                // a list of devices which haven't checked existing online shop yet.
                devList.ForEach(x =>
                {
                    if (x.PcRegionLanguage != currentRegionAndLanguage)
                    {
                        targetDevList.Add(x);
                    }
                    else
                    {
                        notTargerDevList.Add(x);
                    }
                });

                // When every device already matches, no request is made and isUpdate stays false.
                if (targetDevList.Any())
                {
                    isUpdate = true;

                    // convert ModelName to SupplyUrl, and Save.
                    targetDevList = await UpdateSupplyUrlInfo(targetDevList, proxy, currentRegionAndLanguage).ConfigureAwait(false);
                }

                // Checked devices come first, then the unchecked ones, so the returned order can
                // differ from devList.
                targetDevList.AddRange(notTargerDevList);

                return (isUpdate, targetDevList);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.SupplyUrl, ex.Message ?? string.Empty);
                Logger.Debug(LogCategory.SupplyUrl, string.Format("{0}", ex));

                // On any failure false is reported and the input list is returned.
                return (false, devList);
            }
        }

        /// <summary>
        /// Update the online shop existence information
        /// </summary>
        /// <param name="deviceDataList">a list of device data to update</param>
        /// <param name="proxy">use if you need connection over proxy; otherwise, use Null.</param>
        /// <param name="currentRegionAndLanguage">current region and language</param>
        /// <returns>result</returns>
        public static async Task<List<DeviceData>> UpdateSupplyUrlInfo(List<DeviceData> deviceDataList, IWebProxy proxy, string currentRegionAndLanguage)
        {
            // Every device whose maker is not the zero value starts with no shop; the checks below
            // may set it again.
            deviceDataList.Where(x => x.DeviceMaker != 0).ToList().ForEach(x =>
            {
                x.SupplyUrlExits = false;
            });

            // make model name list of the devices made by the own maker.
            List<string> modelNameList = deviceDataList
                .Where(x => x.DeviceMaker == DeviceMaker.Brother)
                .Select(x => x.ModelName)
                .Distinct()
                .ToList();

            List<string> urlExistsModelNameList = new List<string>();
            List<string> urlErrorModelNameList = new List<string>();

            // One request per distinct model, sent one after another. The maker prefix and "
            // series" are stripped only for the query; results stay keyed by the full model name.
            foreach (var modelName in modelNameList)
            {
                switch (await OnlineShopExists(RemoveSeriesStringFromModelName(modelName.Replace("Brother ", string.Empty)), proxy, currentRegionAndLanguage).ConfigureAwait(false))
                {
                    case OnlineShopExistenceResult.Exist:
                        urlExistsModelNameList.Add(modelName);
                        break;
                    case OnlineShopExistenceResult.None:
                        break;
                    // HttpError and InternalError both land here.
                    default:
                        urlErrorModelNameList.Add(modelName);
                        break;
                }
            }

            deviceDataList.ForEach(x =>
            {
                // When a model's check failed, its flag and region/language are left as they are,
                // so the device is checked again on the next call. Models of other makers are
                // never queried, so they get false and the current region/language.
                x.SupplyUrlExits = urlErrorModelNameList.Contains(x.ModelName) ? x.SupplyUrlExits : urlExistsModelNameList.Contains(x.ModelName);
                x.PcRegionLanguage = urlErrorModelNameList.Contains(x.ModelName) ? x.PcRegionLanguage : currentRegionAndLanguage;
            });

            return deviceDataList;
        }

        /// <summary>
        /// Checks whether the online shop corresponding to the specified model name exists or not.
        /// </summary>
        /// <param name="modelNameWithoutCompanyName">model name without manufacturer name</param>
        /// <param name="proxy">use if you need connection over proxy; otherwise, use Null.</param>
        /// <param name="currentRegionAndLanguage">current region and language</param>
        /// <returns>result</returns>
        public static async Task<OnlineShopExistenceResult> OnlineShopExists
            (string modelNameWithoutCompanyName, IWebProxy proxy, string currentRegionAndLanguage)
        {
            var url = GetOnlineShopExistenceURL(modelNameWithoutCompanyName, currentRegionAndLanguage).AbsoluteUri;
            return await OnlineShopExists(proxy, url, CheckRequestTimeout);
        }

        /// <summary>
        /// Gets URL for check existing online shop corresponding specified model name.
        /// </summary>
        /// <param name="modelNameWithoutCompanyName">model name without manufacturer name</param>
        /// <param name="currentRegionAndLanguage">current region and language</param>
        /// <returns>URL, the URL with query is encoded when it includes query.</returns>
        public static Uri GetOnlineShopExistenceURL(string modelNameWithoutCompanyName, string currentRegionAndLanguage)
        {
            var query = GetQuery(modelNameWithoutCompanyName, SiteType.OnlineShop, currentRegionAndLanguage);

            // The Uri constructor escapes characters such as spaces, so "AB 1" is sent as
            // "AB%201".
            return new Uri(CheckUrl + query);
        }

        /// <summary>
        /// Gets URL to navigate the existing online shop corresponding specified model name.
        /// </summary>
        /// <param name="modelName">model name</param>
        /// <param name="currentRegionAndLanguage">current region and language</param>
        /// <returns>URL, the URL with query is encoded when it includes query.</returns>
        public static Uri GetOnlineShopURL(string modelName, string currentRegionAndLanguage)
        {
            // Applies the same stripping as the check, so both URLs carry the same query for one
            // model.
            var query = GetQuery(
                RemoveSeriesStringFromModelName(modelName.Replace("Brother ", string.Empty)),
                SiteType.OnlineShop,
                currentRegionAndLanguage);

            return new Uri(ShopUrl + query);
        }

        /// <summary>
        /// Checks whether the online shop corresponding to the specified model name exists or not.
        /// </summary>
        /// <param name="proxy">use if you need connection over proxy; otherwise, use Null.</param>
        /// <param name="url">URL for an online shop check</param>
        /// <param name="timeout">timeout for HTTP request</param>
        /// <returns>result</returns>
        private static async Task<OnlineShopExistenceResult> OnlineShopExists(
            IWebProxy proxy, string url, double timeout)
        {
            // A new handler and client are made for each check and disposed when it returns.
            using (WebRequestHandler handler = HttpClientExtensions.CreateHandler(proxy))
            {
                using (var httpClient = new HttpClient(handler))
                {
                    try
                    {
                        var httpResponse = await httpClient.GetAsync(url).ConfigureAwait(false);

                        // Any status other than 200, other 2xx codes included, counts as
                        // HttpError.
                        if (httpResponse.StatusCode != HttpStatusCode.OK)
                        {
                            return OnlineShopExistenceResult.HttpError;
                        }

                        var stream = await httpResponse.Content.ReadAsStreamAsync().ConfigureAwait(false);
                        using (var reader = new System.IO.StreamReader(stream))
                        {
                            var result = await reader.ReadToEndAsync();
                            // The body must be exactly "exist" or "none"; extra whitespace, other
                            // casing or any other text gives InternalError.
                            switch (result)
                            {
                                case "exist":
                                    return OnlineShopExistenceResult.Exist;
                                case "none":
                                    return OnlineShopExistenceResult.None;
                                case "error":
                                default:
                                    return OnlineShopExistenceResult.InternalError;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions, a failed connection included, are logged and returned as
                        // InternalError instead of thrown.
                        Logger.Error(LogCategory.SupplyUrl, ex.Message ?? string.Empty);
                        Logger.Debug(LogCategory.SupplyUrl, string.Format("{0}", ex));

                        return OnlineShopExistenceResult.InternalError;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a query string for HTTP GET of online shop check.
        /// </summary>
        /// <param name="modelNameWithoutCompanyName">model name without manufacturer name</param>
        /// <param name="siteType">service to be checked if it's available or not</param>
        /// <param name="currentRegionAndLanguage">current region and language</param>
        /// <returns>query string</returns>
        private static string GetQuery(string modelNameWithoutCompanyName, SiteType siteType, string currentRegionAndLanguage)
        {
            // Both callers in this class pass OnlineShop, so "OS" is what gets sent.
            var siteTypeString = (siteType == SiteType.EnlightenmentSite) ? "GS" : "OS";
            // Expects exactly one hyphen: "ab-cd" gives region "ab" and language "cd". Any other
            // shape is logged and both are sent empty. A null value throws.
            var target = currentRegionAndLanguage.Split('-');
            var region = string.Empty;
            var language = string.Empty;
            if (target.Count() == 2)
            {
                region = target[0];
                language = target[1];
            }
            else
            {
                Logger.Error(LogCategory.SupplyUrl, "Current region and language is invalid.(" + currentRegionAndLanguage + ")");
            }

            // With model "M1" and "ab-cd" the query is "?model=M1&country=ab&gengo=cd&site=OS".
            return string.Format(QueryFormat, modelNameWithoutCompanyName, region, language, siteTypeString);
        }
    }
}
