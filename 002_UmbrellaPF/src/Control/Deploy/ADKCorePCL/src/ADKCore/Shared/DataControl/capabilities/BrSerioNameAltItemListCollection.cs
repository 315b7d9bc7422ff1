/*
 * Holds a list of name/alternate capability items and derives filtered copies of it. ListOf builds
 * a collection from the options of a PSF feature, converting each option's name and alternate text
 * to the target enum. WithoutConstrained, WithoutAlternate and WithoutName then narrow it, and
 * OfName extracts just the names. Each filter builds a new collection with the same UNKNOWN
 * sentinel, but returns this same instance when nothing was removed. A caller that modifies the
 * result may therefore be modifying the source list.
 */
using System;
using System.Collections.Generic;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.types;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities {

    //--------------------------------------------------------------------------------
    public class BrSerioNameAltItemListCollection<T> : List<BrSerioNameAltItem<T>> where T: struct, IFormattable, IComparable {
        //--------------------------------------------------------------------------------
        private readonly T              T_UNKNOWN;
        //--------------------------------------------------------------------------------
        public BrSerioNameAltItemListCollection(T UNKNOWN) {
            // WithoutAlternate treats this sentinel as "no alternate". With the parameterless
            // constructor it stays default(T), the enum's zero value, and filtered copies inherit
            // whichever value this instance holds.
            T_UNKNOWN = UNKNOWN;
        }//BrSerioNameAltItemListCollection

        //--------------------------------------------------------------------------------
        public BrSerioNameAltItemListCollection() {}
        //--------------------------------------------------------------------------------
        public List<T> OfName() {
            // CollectionOfName reads no instance state, so the empty item serves only as a
            // receiver. This collection is never null here, so the result is never null, only
            // possibly empty.
            BrSerioNameAltItem<T> abstractItems = new BrSerioNameAltItem<T>();
            return abstractItems.CollectionOfName(this);
        }
        //--------------------------------------------------------------------------------
        public BrSerioNameAltItemListCollection<T> WithoutConstrained() {
            BrSerioNameAltItemListCollection<T> list = new BrSerioNameAltItemListCollection<T>(T_UNKNOWN);
            foreach(BrSerioNameAltItem<T> item in this) {
                // Keeps only items whose constraint is Unknown. For example, with three items
                // where one is Other, a new two-item collection is returned; with none removed,
                // this instance itself comes back.
                if(BrConstrained.Unknown.Equals(item.GetConstrained())) {
                    list.Add(item);
                }
            }
            if(list.Count != this.Count) {
                return list;
            }
            return this;
        }
        //--------------------------------------------------------------------------------
        public BrSerioNameAltItemListCollection<T> WithoutAlternate() {
            BrSerioNameAltItemListCollection<T> list = new BrSerioNameAltItemListCollection<T>(T_UNKNOWN);
            foreach (BrSerioNameAltItem<T> item in this) {
                T alternate = item.GetAlternate();
                // An item is dropped only when its alternate is a real value that differs from its
                // name. With sentinel Unknown, (A, B) is skipped, while (A, A) and (A, Unknown)
                // are kept.
                if ((!T_UNKNOWN.Equals(alternate)) && (!item.GetName().Equals(item.GetAlternate()))) {
                    continue;   // skip this item.
                }
                list.Add(item);
            }
            if (list.Count != this.Count) {
                return list;
            }
            return this;
        }
        //--------------------------------------------------------------------------------
        public BrSerioNameAltItemListCollection<T> WithoutName(T name) {
            BrSerioNameAltItemListCollection<T> list = new BrSerioNameAltItemListCollection<T>(T_UNKNOWN);
            foreach (BrSerioNameAltItem<T> item in this) {
                // Removes every item with that name, duplicates included, using the struct's own
                // Equals.
                if (!name.Equals(item.GetName())) {
                    list.Add(item);
                }
            }
            if (list.Count != this.Count) {
                return list;
            }
            return this;
        }
        //--------------------------------------------------------------------------------
        public BrSerioNameAltItemListCollection<TFuncType> ListOf<TFuncType>(BrPsfFeature psfFeature, TFuncType[] values, TFuncType _UNKNOWN, Dictionary<TFuncType, string> conversionTable) where TFuncType : struct, IFormattable, IComparable {
            // The result uses _UNKNOWN, not this collection's sentinel, and this collection's own
            // items are never read. A null feature or a null option list yields an empty
            // collection, not null.
            BrSerioNameAltItemListCollection<TFuncType> list = new BrSerioNameAltItemListCollection<TFuncType>(_UNKNOWN);
            if (psfFeature == null) {
                return list;
            }
            List<BrPsfOption> psfOption = psfFeature.GetPsfOptionList();
            if (psfOption == null) {
                return list;
            }
            foreach (BrPsfOption item in psfOption) {
                // Name and alternate are converted with the same value array, default and table,
                // with _UNKNOWN passed as the default. This makes the two fields comparable
                // members of one enum, as WithoutAlternate needs.
                TFuncType    name        = item.GetNameEnum(values,_UNKNOWN, conversionTable);
                TFuncType    alternate   = item.GetBdiAlternateEnum(values,_UNKNOWN, conversionTable);
                BrSerioNameAltItem<TFuncType> serioNameAltItem = new BrSerioNameAltItem<TFuncType>(name, alternate, item.GetConstrained());
                list.Add(serioNameAltItem);
            }
            return list;
        }
        //--------------------------------------------------------------------------------
    } // class
} // namespace
