namespace Umbrella.Common.Data.ConfigurationControl
{
    using System;

    /// <summary>
    /// Configuration Section Solution.
    /// </summary>
    [Serializable]
    public class ConfigurationSectionSolution : ConfigurationSectionBase
    {
        /// <summary>
        /// Gets a value indicating whether.
        /// </summary>
        public bool IsEnable {
            get;
            private set;
        }

        /// <summary>
        /// The set enable.
        /// </summary>
        /// <param name="isEnable">The is enable.</param>
        public void SetEnable(bool isEnable) {
            // Does nothing when solution_provider_id has no assignment entry, so IsEnable also
            // stays unchanged.
            if (!this.KeyAssignedInfo.ContainsKey("solution_provider_id"))
            {
                return;
            }

            this.IsEnable = isEnable;
            // The id's assignment flag follows the enable state, so disabling also marks the id as
            // unassigned.
            this.KeyAssignedInfo["solution_provider_id"] = isEnable;
        }

        /// <summary>
        /// The need output section.
        /// </summary>
        /// <returns>The <see cref="bool"/>.</returns>
        public override bool NeedOutputSection()
        {
            // IsEnable -> 해당 솔루션이 사용 가능한 상태인 가를 정의
            // SolutionProviderId != "" -> 해당 솔루션으로 승인된 Admin객체인 가를 정의
            return IsEnable && SolutionProviderId != string.Empty;
        }

        /// <summary>
        /// Gets the solution provider id.
        /// </summary>
        [SectionKey("solution_provider_id")]
        [ValidationRegEx(@"^[\x20-\x7E\s]+$")]
        [ValidationLength(0, 255)]
        public string SolutionProviderId { get; private set; } = string.Empty;
    }
}
