/*
 * Matches items by name for BrUtility.FindAll. It compares the name given at construction with the
 * item's IStringName name, using ordinal case-insensitive equality.
 */
using System;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic {
    //--------------------------------------------------------------------------------
    public class BrStringNameChecker<T> : IBrFindAllChecker<T> {
        //--------------------------------------------------------------------------------
        private readonly string mName;
        //--------------------------------------------------------------------------------
        public virtual bool Equal(T item2) {
            // Null items, items that do not implement IStringName and items whose name is null
            // never match, so the checker returns false rather than throwing.
            if (item2 == null) {
                return false;
            }
            if (!(item2 is IStringName iStringName)) {
                return false;
            }
            string name = iStringName.GetNameString();
            if (name == null) {
                return false;
            }
            return name.Equals(mName, StringComparison.OrdinalIgnoreCase);
        }
        //--------------------------------------------------------------------------------
        public BrStringNameChecker(string name) {
            // A null name is rejected here, which is why the FindAll helpers test the name for
            // null first.
            mName = name ?? throw new ArgumentNullException("args name = null");
        }
    } // class
} // namespace
