/*
 * Defines the shared phone-book capability model and the checker used to find general books by
 * name and type. A book holds a name, a list of PSF parameter definitions and a constraint name.
 * Static helpers find books by name in a list, and the caps getters look up the RecordId, Name and
 * SortString definitions in the book's own list. toJsonObject combines the name, those caps and
 * the constraint into one JSON object.
 */
using System;
using System.Collections.Generic;

using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.types;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.Common.DeviceControl;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model
{
    /// <summary>
    /// Checker used for BrBdiGeneralBook lookups. Name matching comes from BrStringNameChecker;
    /// the book's type must match as well, in the same way.
    /// </summary>
    public class BrGeneralBookChecker<TITEM> : BrStringNameChecker<TITEM>, IBrFindAllChecker<TITEM>
    {
        private string mType;

        public BrGeneralBookChecker(string name, string type) :
            base(name)
        {
            this.mType = type;
        }

        public override bool Equal(TITEM item2)
        {
            // An item that does not implement IBrNameBdiType<string> never matches, even with a
            // matching name. The type test runs only after the base name check succeeds and
            // ignores case, so "Fax" equals "FAX".
            return base.Equal(item2) && item2 is IBrNameBdiType<string> book && string.Equals(book.getType(), mType, StringComparison.OrdinalIgnoreCase);
        }
    }

    public abstract class BrBdiPhoneBook : BrXmlBase, IBrPhoneBookCaps, IStringName
    {
        public string Name { get; set; }
        public List<BrPsfParameterDef> PsfParameterDefList { get; set; }

        public string Constrained { get; set; }

        public BrConstrained GetConstrained()
        {
            return BrConstrainedExtend.NameValueOf(Constrained);
        }

        /// <summary>
        /// Returns null rather than an empty list for a null list or name, so callers must test for
        /// both. FindFirstOf does, and yields null in either case.
        /// </summary>
        public static List<T> FindAll<T>(List<T> list, String name) where T : BrBdiPhoneBook
        {
            if ((list == null) || (name == null))
            {
                return null;
            }

            return BrUtility.FindAll(list, new BrStringNameChecker<T>(name));
        }

        public static T FindFirstOf<T>(List<T> list, String name) where T : BrBdiPhoneBook
        {
            if ((name == null) || (list == null))
            {
                return null;
            }

            List<T> destList = FindAll(list, name);
            if ((destList == null) || (destList.Count == 0))
            {
                return null;
            }

            return destList[0];
        }

        public string GetNameString()
        {
            return Name;
        }

        /// <summary>
        /// The three caps getters return defaultValue when the parameter list is null or holds no
        /// definition with the requested name.
        /// </summary>
        public IBrScaleCaps GetRecordIdCaps(IBrScaleCaps defaultValue)
        {
            IBrScaleCaps caps = BrPsfParameterDef.FindFirstOf(PsfParameterDefList, BrPsfParameterDefName.RecordId);
            return (caps == null)? defaultValue: caps;
        }

        public IBrPhoneNameCaps GetNameCaps(IBrPhoneNameCaps defaultValue)
        {
            IBrPhoneNameCaps caps = BrPsfParameterDef.FindFirstOf(PsfParameterDefList, BrPsfParameterDefName.Name);
            return (caps == null) ? defaultValue : caps;
        }

        public IBrPhoneNameCaps GetSortStringCaps(IBrPhoneNameCaps defaultValue)
        {
            IBrPhoneNameCaps caps = BrPsfParameterDef.FindFirstOf(PsfParameterDefList, BrPsfParameterDefName.SortString);
            return (caps == null) ? defaultValue : caps;
        }

        public virtual BrJsonObject toJsonObject()
        {
            BrJsonObject obj = new BrJsonObject();

            obj.put(JsonKey("name"), Name);
            // Null defaults are passed so that absent caps reach SafeToJsonObject as null rather
            // than as a placeholder.
            obj.put(JsonKey("RecordIdCaps", typeof(IBrScaleCaps)), BrUtility.SafeToJsonObject(GetRecordIdCaps(null)));
            obj.put(JsonKey("NameCaps", typeof(IBrPhoneNameCaps)), BrUtility.SafeToJsonObject(GetNameCaps(null)));
            obj.put(JsonKey("SortStringCaps", typeof(IBrPhoneNameCaps)), BrUtility.SafeToJsonObject(GetSortStringCaps(null)));
            var constrainedCaps = GetConstrained();
            obj.put(JsonKey(typeof(BrConstrained)), (constrainedCaps == BrConstrained.Unknown) ? null : GetConstrained().ToString());

            // Returns null instead of an object that BrJsonObject reports as empty. Subclasses can
            // override this virtual method to add entries.
            if (obj.Length <= 0)
            {
                return null;
            }

            return obj;
        }
    }
}
