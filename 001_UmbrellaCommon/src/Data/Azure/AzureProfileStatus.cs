/*
 * Holds one Azure profile's status row, keyed by a text id that defaults to a hyphen-free GUID.
 * The last-online time is kept as a DateTimeOffset but persisted through an invariant-culture
 * string, and IsAzureOnline starts as true.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using Umbrella.Common.Data.Db;

namespace Umbrella.Common.Data.Azure
{
    [Table("AzureProfileStatus")]
    public class AzureProfileStatus
    {
        public enum AzureStatus
        {
            /// <summary>
            /// The values run from 0 to 4 in order, so InActive (3) and OffLIne (4) are separate
            /// values and never compare equal to Inactive (1) or Offline (2).
            /// </summary>
            Active,
            Inactive,
            Offline,
            // used by 014
            InActive,
            OffLIne
        }

        [Db(DbAttribute.DbAttributeType.DbTypeTextPrimaryKey)]
        public string ProfileId { get; set; } = Guid.NewGuid().ToString().Replace("-", string.Empty);

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Name { get; set; } = string.Empty;

        [NotMapped]
        public DateTimeOffset LastOnlineDate { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string LastOnlineDateString
        {
            get
            {
                return LastOnlineDate.ToString(CultureInfo.InvariantCulture);
            }

            set
            {
                // Null or unparseable text yields DateTimeOffset.MinValue instead of throwing. The
                // getter's invariant format keeps whole seconds and the offset, so fractions of a
                // second are lost on a round trip.
                LastOnlineDate = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset date) ? date : DateTimeOffset.MinValue;
            }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool IsAzureOnline { get; set; } = true;
    }
}
