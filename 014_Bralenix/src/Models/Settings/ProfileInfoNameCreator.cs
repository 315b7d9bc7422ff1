/*
 * Builds a profile name that is not yet in a given list by appending a number to
 * DefaultProfileName and counting up until the name is free.
 */
using System.Collections.Generic;
using System.Linq;

namespace Bralenix.Models.Settings
{
    class ProfileInfoNameCreator
    {
        public string DefaultProfileName { get; set; } = "Device Notification";

        private IEnumerable<string> ProfileNames { get; }

        public ProfileInfoNameCreator(IEnumerable<string> profileNames)
        {
            ProfileNames = profileNames ?? new List<string>();
        }

        /// <summary>
        /// Example: if the existing names are Device Notification1 and Device Notification2,
        /// Create() tries 1, then 2, then returns Device Notification3; a null list counts as
        /// empty.
        /// </summary>
        public string Create(int index = 1)
        {
            string num = index.ToString();
            string name = DefaultProfileName + num;

            if (ProfileNames.All((p) => p != name))
                return name;

            return Create(index += 1);
        }
    }
}
