/*
 * A phone-book capability that also carries a type string, with lookups that match on both name
 * and type through BrGeneralBookChecker.
 */
using System;
using System.Collections.Generic;

using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.types;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model
{
    public class BrBdiGeneralBook : BrBdiPhoneBook, IBrNameBdiType<string>, IBrGeneralPhoneBookCaps
    {
        public string BdiType { get; set; }

        /// <summary>
        /// Null becomes empty here, so a book with no type matches a lookup for "" but not one for
        /// null, because the checker compares the two with string.Equals.
        /// </summary>
        public string getType()
        {
            return BdiType ?? string.Empty;
        }

        /// <summary>
        /// Both lookup helpers return null, not an empty list, for a null list or name. The type is
        /// not checked here and may be null.
        /// </summary>
        internal static List<BrBdiGeneralBook> FindAll(List<BrBdiGeneralBook> list, String name, String type)
        {
            if ((list == null) || (name == null))
            {
                return null;
            }

            return BrUtility.FindAll(list, new BrGeneralBookChecker<BrBdiGeneralBook>(name, type));
        }

        internal static BrBdiGeneralBook FindFirstOfByType(List<BrBdiGeneralBook> list, String name, String type)
        {
            if ((name == null) || (list == null))
            {
                return null;
            }

            List<BrBdiGeneralBook> destList = FindAll(list, name, type);
            if ((destList == null) || (destList.Count == 0))
            {
                return null;
            }

            return destList[0];
        }
    }
}
