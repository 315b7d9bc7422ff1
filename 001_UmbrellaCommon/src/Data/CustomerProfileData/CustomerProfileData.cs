/*
 * Model for a single-row CustomerProfileData table: the primary key property always returns 1, so
 * every instance maps to the same row. The chosen reasons for using are kept as a list and stored
 * as one text column of comma-separated enum numbers.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Umbrella.Common.Data.Db;

namespace Umbrella.Common.Data.CustomerProfileData
{
    /// <summary>
    /// You can always edit only one row whose ID is one.
    /// </summary>
    [Table("CustomerProfileData")]
    public class CustomerProfileData
    {
        private const int Id = 1;

        [Db(DbAttribute.DbAttributeType.DbTypeIntegerPrimaryKey)]
        public int CustomerProfileDataId => Id;

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string CustomerRegistryUuid { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool IsAcceptShareInformation { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string SelectedReasonForUsingString
        {
            get => string.Join(",", SelectedReasonForUsing.Select(x => ((int)x).ToString()));
            // Reverses the getter, so "0,3" becomes [(ReasonForUsing)0, (ReasonForUsing)3]. An
            // empty string makes int.Parse throw, and null makes Split throw.
            set => SelectedReasonForUsing = value.Split(',').ToList().Select(x => (ReasonForUsing)int.Parse(x)).ToList();
        }

        /// <summary>
        /// A new object starts with a one-element list holding None, so its text column is not
        /// empty.
        /// </summary>
        [NotMapped] public List<ReasonForUsing> SelectedReasonForUsing { get; set; } = new() { ReasonForUsing.None };

        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public IndustryType SelectedIndustryType { get; set; } = IndustryType.None;

        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public CompanySize SelectedCompanySize { get; set; } = CompanySize.None;
    }
}
