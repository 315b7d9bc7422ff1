using System.Collections.Generic;

namespace Umbrella.PF.BusinessLogic.Deploy
{
    /// <summary>
    /// What the deployment profile (CSV) of a setting file deploy looks like.
    /// </summary>
    public static class Deploy
    {
        /// <summary>
        /// The columns of a new deployment profile, as the profile reader (MapplyProfileManager)
        /// finds them; dynamic-keyword columns follow them.
        /// </summary>
        public static IEnumerable<string> GetProfileHeaderNames()
        {
            return new[] { "IP Address", "Node Name", "Serial Number", "Password", "File Path", "Package Password" };
        }
    }
}
