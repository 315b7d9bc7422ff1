/*
 * Maps one row of the PrintVolume table: a machine's total, colour and monochrome page counts for
 * one day. The row key is the pair PrintDateId and MachineId. PrintDateId is derived whenever
 * DateString is set, so assigning DateString fills in the day key.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Xml.Serialization;
using Umbrella.Common.Data.Db;

namespace Umbrella.Common.Data.PrintVolume
{
    [Serializable]
    [Table("PrintVolume")]
    public class PrintVolumeData
    {
        private string _machineId;
        /// <summary>
        /// Stays default(DateTimeOffset) until DateString is assigned.
        /// </summary>
        private DateTimeOffset _lastUpdateDate;
        /// <summary>
        /// Nullable counts let a row hold no value for a count.
        /// </summary>
        private int? _totalPageCount;
        private int? _colorPageCount;
        private int? _monochromePageCount;

        /// <summary>
        /// Forms the composite primary key with MachineId; setting DateString overwrites it, so a
        /// direct assignment only holds if made afterwards.
        /// </summary>
        [DbAttribute(DbAttribute.DbAttributeType.DbTypeTextPrimaryKey)]
        public string PrintDateId { get; set; }

        [DbAttribute(DbAttribute.DbAttributeType.DbTypeTextPrimaryKey)]
        public string MachineId
        {
            get
            {
                return _machineId;
            }

            set
            {
                _machineId = value;
            }
        }

        [DbAttribute(DbAttribute.DbAttributeType.DbTypeText)]
        public string DateString
        {
            get
            {
                // Invariant-culture text, which the setter parses back with the same culture.
                return _lastUpdateDate.ToString(CultureInfo.InvariantCulture);
            }

            set
            {
                // Unparseable or null text falls back to DateTimeOffset.MinValue rather than
                // throwing, and the key is still rebuilt from that value.
                _lastUpdateDate = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t : DateTimeOffset.MinValue;
                // The key is the date part as eight digits, year then month then day, so all times
                // on one day share a key and give one row per machine per day.
                PrintDateId = _lastUpdateDate.ToString("yyyyMMdd");
            }
        }

        [DbAttribute(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPageCount
        {
            get
            {
                return _totalPageCount;
            }

            set
            {
                _totalPageCount = value;
            }
        }

        [DbAttribute(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? ColorPageCount
        {
            get
            {
                return _colorPageCount;
            }

            set
            {
                _colorPageCount = value;
            }
        }

        [DbAttribute(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? MonochromePageCount
        {
            get
            {
                return _monochromePageCount;
            }

            set
            {
                _monochromePageCount = value;
            }
        }
    }
}
