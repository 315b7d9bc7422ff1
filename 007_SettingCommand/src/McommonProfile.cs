/*
 * Holds one device row from a deployment profile along with the outcome of its run, and turns both
 * into result-file lines. The raw CSV values are kept as given. OnNotify fills the shared
 * ResultObject as callbacks arrive, and GetResultFileHeader and GetResultFileData then emit the
 * result columns in matching order. ResultObject must be assigned before OnNotify or
 * GetResultFileData runs, since both dereference it.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace SettingCommand
{
    public class McommonProfile
    {
        #region Fields

        /// <summary>
        /// A copy of the constructor values; a null argument becomes an empty collection. These
        /// values lead every result-file row.
        /// </summary>
        public Collection<string> RawDatas { get; }
        public virtual McommonResultObject ResultObject { get; set; }

        #endregion

        #region Properties

        public string IpAddress { get; set; } = "";

        public string NodeName { get; set; } = "";

        public string SerialNumber { get; set; } = "";

        /// <summary>
        /// Node name followed by the bracketed address; with both empty this yields " []".
        /// </summary>
        public override string ToString() => NodeName + " [" + IpAddress + "]";

        #endregion

        public McommonProfile(string[] values = null)
        {
            RawDatas = new Collection<string>(values ?? Array.Empty<string>());
        }

        /// <summary>
        /// Returns true only for Execution, which records the start time. Every other value records
        /// the finish time and sets Result to Success or Error, with Detail holding the enum name
        /// unless the value is Success.
        /// </summary>
        public virtual bool OnNotify(Umbrella.Common.Data.Result.CallbackResult result, bool isRecoredTime)
        {
            if (result == Umbrella.Common.Data.Result.CallbackResult.Execution)
            {
                if (isRecoredTime)
                {
                    ResultObject.StartDateTime = DateTime.Now;
                }

                return true;
            }

            if (isRecoredTime)
            {
                ResultObject.FinishDateTime = DateTime.Now;
            }

            var success = result == Umbrella.Common.Data.Result.CallbackResult.Success;
            ResultObject.Result = success ? "Success" : "Error";
            ResultObject.ResultDetail = success ? "Success" : result.ToString();

            return false;
        }

        /// <summary>
        /// Builds one option for each non-empty identifier, with the other field blanked. A profile
        /// with both yields two options, and one with neither yields an empty array.
        /// </summary>
        public DeviceIdentificationOption[] CreateDeviceIdentificationOption()
        {
            var opts = new System.Collections.Generic.List<DeviceIdentificationOption>();
            if (!string.IsNullOrEmpty(NodeName))
            {
                opts.Add(new DeviceIdentificationOption() { NodeName = NodeName, IpAddress = "" });
            }
            if (!string.IsNullOrEmpty(IpAddress))
            {
                opts.Add(new DeviceIdentificationOption() { NodeName = "", IpAddress = IpAddress });
            }
            return opts.ToArray();
        }
        /// <summary>
        /// withOutput is not used here. The four names match the four values that GetResultFileData
        /// appends after the raw data.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<string> GetResultFileHeader(bool withOutput)
        {
            foreach(var header in new string[]{
                "Result",
                "Detail",
                "Start time",
                "Finish time",
            })
            {
                yield return header;
            }
        }
        public virtual System.Collections.Generic.IEnumerable<string> GetResultFileData(bool withOutput)
        {
            foreach(var data in RawDatas)
            {
                yield return data;
            }
            // A default DateTime marks a time that was never recorded, for example when
            // isRecoredTime was false, and it is written as an empty cell.
            var date = new DateTime();
            foreach(var data in new string[]{
                ResultObject.Result,
                ResultObject.ResultDetail,
                ResultObject.StartDateTime.CompareTo(date) != 0 ? ResultObject.StartDateTime.ToString(CultureInfo.CurrentCulture) : string.Empty,
                ResultObject.FinishDateTime.CompareTo(date) != 0 ? ResultObject.FinishDateTime.ToString(CultureInfo.CurrentCulture) : string.Empty,
            })
            {
                yield return data;
            }
        }
    }
}
