/*
 * Wraps one capability value as a name/alternate pair of the same struct type plus a BrConstrained
 * flag, and turns it into JSON. toJsonObject writes the pair under "name" and "alternate", using
 * an enum's text but null for an enum whose text is UNKNOWN, and writes the constraint under the
 * full type name of BrConstrained. CreateJsonArray and CollectionOfName use no instance state and
 * work only on the list passed in, so BrSerioNameAltItemListCollection creates an empty instance
 * just to call them.
 */
using System;
using System.Collections.Generic;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.types;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities {

    //--------------------------------------------------------------------------------
    public class BrSerioNameAltItem<T> : IBrCapsBase where T : struct, IFormattable, IComparable {
        //--------------------------------------------------------------------------------
        private const string JSONKEY_NAME      = "name";   // string
        private const string JSONKEY_ALT       = "alternate";   // string
        /// <summary>
        /// The match is ordinal, so only an enum member spelled exactly UNKNOWN becomes null; text
        /// such as Unknown or unknown is written as it is.
        /// </summary>
        private const string JSONVAL_UNKNOWN   = "UNKNOWN";   // string
        //--------------------------------------------------------------------------------
        private readonly T                                  name;
        private readonly T                                  alternate;
        private readonly BrConstrained                      _constrained;
        //--------------------------------------------------------------------------------
        public T                    GetName()               { return name; }
        public T                    GetAlternate()          { return alternate; }
        public BrConstrained        GetConstrained()        { return _constrained; }
        //--------------------------------------------------------------------------------
        public BrSerioNameAltItem(T name, T alternate, BrConstrained constrained) {
            this.name               = name;
            this.alternate          = alternate;
            this._constrained       = constrained;
        }//BrSerioNameAltItem

        //--------------------------------------------------------------------------------
        public BrSerioNameAltItem() {}
        //--------------------------------------------------------------------------------
        public BrJsonObject toJsonObject() {
            BrJsonObject jsonObj = new BrJsonObject();
            // T is only constrained to struct, so the Enum test is made at runtime. An enum member
            // named UNKNOWN stores null and any other member stores its text. A non-enum struct
            // such as int stores the boxed value itself.
            if(name is Enum) {
                var ans = name.ToString();
                jsonObj.put(JSONKEY_NAME, JSONVAL_UNKNOWN.Equals(ans, StringComparison.Ordinal)?null:ans);
            } else  {
                jsonObj.put(JSONKEY_NAME, name);
            }
            if(alternate is Enum) {
                var ans = alternate.ToString();
                jsonObj.put(JSONKEY_ALT, JSONVAL_UNKNOWN.Equals(ans, StringComparison.Ordinal) ? null : ans);
            } else {
                jsonObj.put(JSONKEY_ALT, alternate);
            }
            // The key is typeof(BrConstrained).ToString(), the namespace-qualified type name, not
            // a short word. The value is the enum text, or null when the flag equals
            // BrConstrained.Unknown.
            jsonObj.put(typeof(BrConstrained).ToString(), BrConstrained.Unknown.Equals(_constrained) == false ? this.GetConstrained().ToString() : null);
            return jsonObj;
        }
        //--------------------------------------------------------------------------------
        public BrJsonArray CreateJsonArray<TS>(List<BrSerioNameAltItem<TS>> list) where TS : struct, IFormattable, IComparable {
            // Both null and empty lists return null rather than an empty array. CollectionOfName,
            // by contrast, returns an empty list for an empty input.
            if (list == null) {
                return null;
            }
            if(list.Count == 0) {
                return null;
            }
            BrJsonArray jsonArray = new BrJsonArray();
            foreach(BrSerioNameAltItem<TS> item in list) {
                jsonArray.Put(item.toJsonObject());
            }
            return jsonArray;
        }
        //--------------------------------------------------------------------------------
        public List<TS> CollectionOfName<TS>(List<BrSerioNameAltItem<TS>> list) where TS : struct, IFormattable, IComparable {
            if (list == null) {
                return null;
            }
            // Capacity is preset to the input count. Names are copied in list order with
            // duplicates kept, and alternates and constraints are dropped.
            List<TS> value = new List<TS>(list.Count);
            foreach (BrSerioNameAltItem<TS> item in list) {
                value.Add(item.GetName());
            }
            return value;
        }
        //--------------------------------------------------------------------------------
    } // class
} // namespace
